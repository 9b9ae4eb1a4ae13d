using System.Collections;
using System.Collections.Generic;

namespace EZData
{
    /// <summary>
    /// Defines a delegate for updating a Property when the source change.
    /// </summary>
    public delegate void NotifyPropertyChanged();

    public delegate void VariableContextChangeDelegate();

    public interface IBinding
    {   
        /// <summary>
        /// Notifies the binding that it's context has been changed.
        /// </summary>
        void OnContextChange();

        /// <summary>
        /// The paths this binding reads, so a context can tell which of them a change touches.
        /// </summary>
        IList<string> ReferencedPaths { get; }
    }
}
