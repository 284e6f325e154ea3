using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Represents the Interactivity DataTemplate.
    /// </summary>
    public class InteractivityTemplate : DataTemplate
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public InteractivityTemplate()
        {

        }
    }
}
