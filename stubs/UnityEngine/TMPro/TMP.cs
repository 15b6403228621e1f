// Stand-in for TextMesh Pro (TMPro): text components hold their text and colour.
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : Graphic
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value; }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
