using Halfling.Serialization;

namespace TankyTank.Game.Bullets
{
    /// <summary>
    /// Input to a bullet in-game.
    /// </summary>
    [AutoSerializable]
    class BulletInput
    {
        /// <summary>
        /// The flags are independent; Bullet gives forward priority over backward, while left and
        /// right both apply and can cancel out.
        /// </summary>
        [Serial]
        public bool MoveForeward;
        [Serial]
        public bool MoveBackward;
        [Serial]
        public bool RotateLeft;
        [Serial]
        public bool RotateRight;

        public BulletInput(bool moveForeward, bool moveBackward, bool rotateLeft, bool rotateRight)
        {
            this.MoveForeward = moveForeward;
            this.MoveBackward = moveBackward;
            this.RotateLeft = rotateLeft;
            this.RotateRight = rotateRight;
        }

        /// <summary>
        /// Compares this input to the specified input and returns true if any give input is different.
        /// </summary>
        public bool DiffsWith(BulletInput ti)
        {
            // Any single differing flag counts as a change, which sets the dirty flag and triggers
            // a position update.
            return MoveForeward != ti.MoveForeward || MoveBackward != ti.MoveBackward || RotateLeft != ti.RotateLeft || RotateRight != ti.RotateRight;
        }
    }
}
