// Stand-in for UnityEngine.GUI (the immediate-mode GUI drawn in OnGUI, which the stand-in never calls): keeps the skin and colors; Label draws nothing.
namespace UnityEngine
{
	public static class GUI
	{
		static GUISkin s_Skin;

		public static GUISkin skin
		{
			get
			{
				if (!s_Skin) s_Skin = ScriptableObject.CreateInstance<GUISkin>();
				return s_Skin;
			}
			set { s_Skin = value; }
		}

		public static Color color = Color.white;

		public static Color contentColor = Color.white;

		public static void Label(Rect position, string text, GUIStyle style) { }

		public static void Label(Rect position, GUIContent content) { }
	}
}
