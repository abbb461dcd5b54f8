/*
 * Menu windows whose Exit input detaches the window and reports the input handled, while Continue
 * returns false.
 */
using Engine.Renderer;
using Engine.MathEx;
using Engine;
using Engine.UISystem;

namespace GameEntities
{
	public abstract class GeneralMenuWindow : GeneralWindow
	{
		[Input]
		public virtual bool Exit(string value)
		{
			SetShouldDetach();

			return true;
		}

		[Input]
		public virtual bool Continue(string value)
		{
			return false;
		}
	}
}
