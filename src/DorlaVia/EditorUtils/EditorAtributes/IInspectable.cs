namespace DorlaVia.EditorUtils.EditorAtributes
{
    /// <summary>
    /// Marks a component whose inspector shows its read-only state.
    /// </summary>
    public interface IInspectable
    {
    }
}
