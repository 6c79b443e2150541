/*
 * Map editor callback that receives the size of a new map to create.
 */
using System.Drawing;

namespace TankyTank.MapEdit
{
    internal delegate void CreateMapCallback(Size size);
}
