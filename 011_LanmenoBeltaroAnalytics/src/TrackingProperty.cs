namespace Lanmeno.Beltaro.Analytics
{
    /// <summary>
    /// A named value added to a tracked event's properties.
    /// </summary>
    public class TrackingProperty
    {
        public TrackingProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}
