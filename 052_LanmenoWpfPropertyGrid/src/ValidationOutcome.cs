namespace Lanmeno.Wpf.PropertyGrid
{
    /// <summary>
    /// A validation message for one property of the selected object, shown beside that property.
    /// </summary>
    public class ValidationOutcome
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationOutcome"/> class.
        /// </summary>
        /// <param name="validationClass">The kind of message.</param>
        /// <param name="propertyName">The name of the property it is about.</param>
        /// <param name="message">The message shown to the user.</param>
        public ValidationOutcome(ValidationClass validationClass, string propertyName, string message)
        {
            ValidationClass = validationClass;
            PropertyName = propertyName;
            Message = message;
        }

        public ValidationClass ValidationClass { get; }

        public string PropertyName { get; }

        public string Message { get; }
    }
}
