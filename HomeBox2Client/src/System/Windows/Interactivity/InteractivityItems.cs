using System.Collections.Generic;
using System.Windows;

namespace System.Windows.Interactivity
{
    public class InteractivityItems : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.RegisterAttached(
            "Template", typeof(InteractivityTemplate), typeof(InteractivityItems), new PropertyMetadata(null, OnTemplateChanged));

        private List<Behavior> _behaviors;
        private List<TriggerBase> _triggers;

        public List<TriggerBase> Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    _triggers = new List<TriggerBase>();
                }
                return _triggers;
            }
        }

        public List<Behavior> Behaviors
        {
            get
            {
                if (_behaviors == null)
                {
                    _behaviors = new List<Behavior>();
                }
                return _behaviors;
            }
        }

        public static InteractivityTemplate GetTemplate(DependencyObject obj)
        {
            return (InteractivityTemplate)obj.GetValue(TemplateProperty);
        }

        public static void SetTemplate(DependencyObject obj, InteractivityTemplate value)
        {
            obj.SetValue(TemplateProperty, value);
        }

        /// <summary>
        /// Runs each time the attached property changes; a template must load as an
        /// InteractivityItems, and clearing it adds nothing.
        /// </summary>
        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var template = (InteractivityTemplate)e.NewValue;
            if (template == null)
            {
                return;
            }
            // Lock the InteractivityTemplate so that no modifications can occur after load.
            template.Seal();

            // Load the template's content and cast it to an InteractivityItems object.
            var view = (InteractivityItems)template.LoadContent();
            // Items from the template are added to the target's own collections, so every element
            // using the template gets its own instances.
            var behaviorCollection = Interaction.GetBehaviors(d);
            var triggerCollection = Interaction.GetTriggers(d);

            // Add all of the behaviors.
            foreach (var behavior in view.Behaviors)
            {
                // Items are appended and never cleared, so setting the template again adds them a
                // second time.
                behaviorCollection.Add(behavior);
            }

            // Add all of the triggers.
            foreach (var triggerBase in view.Triggers)
            {
                triggerCollection.Add(triggerBase);
            }
        }
    }
}
