/*
 * Declares an internal delegate type taking no arguments and returning nothing.
 */
namespace Halfling.Graphics
{
	internal delegate void DelayedAction();
}
