// The game protocol: conversions of protocol messages to Unity types.
using UnityEngine;

namespace soccer
{
    public partial class position
    {
        public Vector2 ToVector2()
        {
            return new Vector2((float)x, (float)y);
        }
    }
}
