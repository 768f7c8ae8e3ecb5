namespace Com.EltaNex.Common.ToolBox.Validation
{
    /// <summary>
    /// A check of one form field; validators chain through NextValidator.
    /// </summary>
    public interface IControlValidator
    {
        IControlValidator NextValidator { get; set; }

        bool Validate();
    }
}
