// Stand-in for TextMesh Pro's TMP_Text: keeps its text and draws nothing.
namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}
