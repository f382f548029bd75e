using System.Data.Entity;


namespace CALVETIA.Core
{
    // our db initializer, starts db if first use (deleting the previous one if the model changed)
    public class Initializer : DropCreateDatabaseIfModelChanges<MyContext>
    {
        /// <summary>
        /// Adds no seed data, so a recreated database starts out empty.
        /// </summary>
        protected override void Seed(MyContext context)
        {
            base.Seed(context);
        }
    }
}
