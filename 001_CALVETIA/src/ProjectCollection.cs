/*
 * A data object holds a string feature id, an integer id, a string layout id and a name, and tells
 * listeners when any of them change. Each setter compares the new value with the stored one. Only
 * when they differ does it raise PropertyChanging before writing the field and PropertyChanged
 * after it, so handlers can observe both states. Event subscriptions are updated without locks.
 * The constructor and the deserialization callback both run the same Initialize step.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading;

public class ProjectCollection : INotifyPropertyChanging, INotifyPropertyChanged
{
    private string _FeatureId;
    private int _Id;
    private string _LayoutId;
    private string _ProjectCollectionName;
    private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;
    private System.ComponentModel.PropertyChangingEventHandler propertyChangingHandler;
    /// <summary>
    /// One shared instance is reused for every PropertyChanging raise, and it carries no specific
    /// property name.
    /// </summary>
    private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler current;
            PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
            // The loop reads the current handler list, builds a combined list, and stores it only
            // if the field still holds what was read. If another thread subscribed in between,
            // CompareExchange returns that newer list and the loop retries with it, so neither
            // subscription is lost.
            do
            {
                current = propertyChanged;
                PropertyChangedEventHandler updated = (PropertyChangedEventHandler) Delegate.Combine(current, value);
                propertyChanged = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChangedHandler, updated, current);
            }
            while (propertyChanged != current);
        }
        remove
        {
            PropertyChangedEventHandler current;
            PropertyChangedEventHandler propertyChanged = this.propertyChangedHandler;
            do
            {
                current = propertyChanged;
                // Delegate.Remove drops the last matching occurrence of value. If value was never
                // subscribed, the list comes back unchanged and the loop exits after one pass.
                PropertyChangedEventHandler updated = (PropertyChangedEventHandler) Delegate.Remove(current, value);
                propertyChanged = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChangedHandler, updated, current);
            }
            while (propertyChanged != current);
        }
    }

    public event PropertyChangingEventHandler PropertyChanging
    {
        add
        {
            PropertyChangingEventHandler current;
            PropertyChangingEventHandler propertyChanging = this.propertyChangingHandler;
            do
            {
                current = propertyChanging;
                PropertyChangingEventHandler updated = (PropertyChangingEventHandler) Delegate.Combine(current, value);
                propertyChanging = Interlocked.CompareExchange<PropertyChangingEventHandler>(ref this.propertyChangingHandler, updated, current);
            }
            while (propertyChanging != current);
        }
        remove
        {
            PropertyChangingEventHandler current;
            PropertyChangingEventHandler propertyChanging = this.propertyChangingHandler;
            do
            {
                current = propertyChanging;
                PropertyChangingEventHandler updated = (PropertyChangingEventHandler) Delegate.Remove(current, value);
                propertyChanging = Interlocked.CompareExchange<PropertyChangingEventHandler>(ref this.propertyChangingHandler, updated, current);
            }
            while (propertyChanging != current);
        }
    }

    public ProjectCollection()
    {
        this.Initialize();
    }

    private void Initialize()
    {
    }

    /// <summary>
    /// The serializer calls this before filling members, so deserialized objects pass through the
    /// same Initialize step as constructed ones.
    /// </summary>
    [OnDeserializing]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void OnDeserializing(StreamingContext context)
    {
        this.Initialize();
    }

    protected virtual void SendPropertyChanged(string propertyName)
    {
        // A new args object is built per call so handlers receive the specific property name.
        // Nothing is allocated when there are no subscribers.
        if (this.propertyChangedHandler != null)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
            this.propertyChangedHandler(this, e);
        }
    }

    protected virtual void SendPropertyChanging()
    {
        if (this.propertyChangingHandler != null)
        {
            this.propertyChangingHandler(this, emptyChangingEventArgs);
        }
    }

    public string FeatureId
    {
        get
        {
            return this._FeatureId;
        }
        set
        {
            // String inequality compares contents, so assigning an equal string, or null over
            // null, raises no events.
            if (this._FeatureId != value)
            {
                this.SendPropertyChanging();
                this._FeatureId = value;
                this.SendPropertyChanged("FeatureId");
            }
        }
    }

    public int Id
    {
        get
        {
            return this._Id;
        }
        set
        {
            // Assigning the same number, such as 5 over 5, leaves the field and listeners
            // untouched.
            if (this._Id != value)
            {
                this.SendPropertyChanging();
                this._Id = value;
                this.SendPropertyChanged("Id");
            }
        }
    }

    public string LayoutId
    {
        get
        {
            return this._LayoutId;
        }
        set
        {
            // PropertyChanging fires while the old layout id is still readable, and
            // PropertyChanged fires after the new one is stored.
            if (this._LayoutId != value)
            {
                this.SendPropertyChanging();
                this._LayoutId = value;
                this.SendPropertyChanged("LayoutId");
            }
        }
    }

    public string ProjectCollectionName
    {
        get
        {
            return this._ProjectCollectionName;
        }
        set
        {
            // The same compare, notify, write, notify order as the other setters applies here.
            if (this._ProjectCollectionName != value)
            {
                this.SendPropertyChanging();
                this._ProjectCollectionName = value;
                this.SendPropertyChanged("ProjectCollectionName");
            }
        }
    }
}
