using System;

namespace DorlaVia.EditorUtils.EditorAtributes
{
    /// <summary>
    /// Shows a field in the inspector without letting it be edited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisableInInspectorAttribute : Attribute
    {
    }
}
