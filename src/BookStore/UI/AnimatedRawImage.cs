using System;
using UnityEngine.UI;

namespace BookStore.UI
{
    /// <summary>
    /// RawImage with animatable shapes; Present drives each shape's value.
    /// </summary>
    public class AnimatedRawImage : RawImage
    {
        [Serializable]
        public class Shape
        {
            public float value;
        }

        public Shape[] shapes = new Shape[0];
    }
}
