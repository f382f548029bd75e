/*
 * Declares an exception type that adds no members of its own; each of its four constructors passes
 * its arguments unchanged to System.Exception.
 */
using System;

namespace CALVETIA.Extensions.SearchInBlock
{
    #region Exeptions
    /// <summary>
    /// The Serializable attribute and the protected SerializationInfo constructor together let a
    /// serializer rebuild this exception from stored data.
    /// </summary>
    [Serializable()]
    public class doSearchException : System.Exception
    {
        #region Constructors
        /// <summary>
        /// Exception construvtor
        /// </summary>
        public doSearchException() : base() { }
        /// <summary>
        /// Exception construvtor
        /// </summary>
        public doSearchException(string message) : base(message) { }
        /// <summary>
        /// Exception construvtor
        /// </summary>
        public doSearchException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Exception construvtor
        /// </summary>
        protected doSearchException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        #endregion Constructors
    }
    #endregion
}
