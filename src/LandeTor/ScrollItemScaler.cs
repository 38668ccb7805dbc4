/*
 * Scales a transform down as it moves away from the horizontal centre, using the same distance
 * curve, factor of 10 and 150 padding as the page markers. Init caches the transform and the
 * half-width once, then each Update call stores the latest curve and size range and applies a
 * uniform x and y scale.
 */
using UnityEngine;

namespace LandeTor
{
    public class ScrollItemScaler
    {
        [SerializeField] private AnimationCurve _curve;
        [SerializeField] private float _minSize;
        [SerializeField] private float _maxSize = 1;

        private Transform _transform;

        private float _extent;

        private const float T_FACTOR = 10;
        private const float PADDING = 150;

        public void Init(AnimationCurve curve, float minSize, float maxSize, Transform transform)
        {
            _curve = curve;

            _minSize = minSize;
            _maxSize = maxSize;

            _transform = transform;

            _extent = AbstractScreen.SCREEN_WIDTH * 0.5f - PADDING;
        }

        public void Update(AnimationCurve curve, float minSize, float maxSize)
        {
            _curve = curve;
            _minSize = minSize;
            _maxSize = maxSize;

            // t reaches 1 at a world x of _extent / 10; beyond that the scale stays at the curve's
            // end value.
            var t = Mathf.Clamp01(Mathf.Abs(_transform.position.x * T_FACTOR) / _extent);
            var scale = Mathf.Lerp(_maxSize, _minSize, _curve.Evaluate(t));
            _transform.localScale = new Vector3(scale, scale, 1);
        }
    }
}
