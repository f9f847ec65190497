namespace App.Logging
{
    /// <summary>
    /// PayloadElement is the base configuration value class used as a template for the actual classes
    /// </summary>
    public abstract class PayloadElement
    {
        public abstract int Length { get; }
        public abstract byte[] Serialize { get; }
        public abstract string ToDisplayText { get; }
    }
}
