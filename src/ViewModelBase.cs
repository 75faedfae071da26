using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Base class for all ViewModel classes.
    /// This class provides helper functions for derived classes to fire off property 
    /// changed events.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region DisplayName

        /// <summary>
        /// Returns the user-friendly name of this object.
        /// Child classes can set this property to a new value, or override it to control the display name.
        /// </summary>
        public virtual string DisplayName { get; protected set; }

        #endregion // DisplayName

        #region Debugging Aides

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // Reached only when the name is not a public instance property. With the default
                // of false, the message is built and dropped. Calls to this method are removed
                // from builds without DEBUG.
                string msg = "Invalid property name: " + propertyName;

                if (this._throwOnInvalidPropertyName)
                    throw new System.Exception(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might 
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool _throwOnInvalidPropertyName { get;  }

        #endregion // Debugging Aides

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Nothing is raised when there are no subscribers. VerifyPropertyName is not called
            // here, so a misspelled name is raised as given. When called without an argument,
            // CallerMemberName supplies the caller's name.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

}
