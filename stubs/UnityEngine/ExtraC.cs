// Stand-in for Unity's Object.FindObjectOfType: the first component of a type on an active object in the scene.
namespace UnityEngine
{
    public partial class Object
    {
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var g in Host.objects)
                if (!g.destroyed && g.activeInHierarchy && g.GetComponent<T>() is T found && !found.destroyed)
                    return found;
            return null;
        }
    }
}
