/*
 * Declares an internal delegate that takes a Key and returns a Boolean.
 */
using System;

namespace Halfling.Input
{
	internal delegate Boolean KeyStateCallback(Key key);
}
