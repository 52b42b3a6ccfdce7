// Stand-in for Unity's UI components. Nothing is drawn: a Text writes each change of its text to the
// output with its object's name, in place of the screen.
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : Graphic
	{
		public Rect uvRect = new Rect(0, 0, 1, 1);
	}

	public class Text : Graphic
	{
		public string m_Text = "";
		public string text
		{
			get => m_Text;
			set
			{
				if (value == m_Text) return;
				m_Text = value;
				Engine.Output("[" + name + "] " + value);
			}
		}
	}
}
