/*
 * Carries a window's definition, unique ID and optional result object to its OnClosing and
 * OnClosed callbacks.
 */
namespace DorlaVia.View.Window 
{
    public class WindowReturnData
    {
        public WindowDefinition WindowDefinition;
        public int              UniqueID;
        public object           Result = null;
        
        public WindowReturnData(WindowDefinition windowDefinition, int uniqueID, object result)
        {
            WindowDefinition = windowDefinition;
            UniqueID      = uniqueID;
            Result        = result;
        }
    }
}
