/*
 * Each fixed step advances six noise clocks by frequency × fixedDeltaTime: three for the position
 * axes, three for the rotation axes. It samples Fbm at each clock and scales the result into an
 * offset. Every time the rest pose is captured, the position offset fades in from zero over
 * timeInitScale through the FadeScale coroutine. The nested serializable parameter classes hold
 * the settings that ArtSetting also exposes for camera shake, and the wrapper properties simply
 * forward to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;


namespace Magic.Visual
{
    /// <summary>
    /// Adds fractal Perlin noise offsets to a rest pose. The rest pose is captured on the first
    /// fixed step with position noise on, and the rest rotation also on enable. With a
    /// Rigidbody2D the pose is moved through the body; otherwise the transform is set.
    /// </summary>
    public class BrownianMotion : MonoBehaviour
    {
        /// <summary>
        /// currentPositionScale is what FixedUpdate applies; FadeScale drives it toward
        /// _positionScale.
        /// </summary>
        [Serializable]
        public class PositionMoveParams
        {
            public bool _enablePositionNoise;
            public float _positionFrequency;
            public float _positionAmplitude;
            public Vector3 _positionScale;
            public int _positionFractalLevel;
            public Vector3 currentPositionScale { get; set; }
        }

        [Serializable]
        public class RotationMoveParams
        {
            public bool _enableRotationNoise;
            public float _rotationFrequency;
            public float _rotationAmplitude;
            public Vector3 _rotationScale;
            public int _rotationFractalLevel;
        }

        /// <summary>
        /// Both must be assigned; the wrapper properties and FixedUpdate dereference them without
        /// checks.
        /// </summary>
        public PositionMoveParams move;
        public RotationMoveParams rotate;

        public bool enablePositionNoise
        {
            get => move._enablePositionNoise;
            set => move._enablePositionNoise = value;
        }

        public bool enableRotationNoise
        {
            get => rotate._enableRotationNoise;
            set => rotate._enableRotationNoise = value;
        }

        public float positionFrequency
        {
            get => move._positionFrequency;
            set => move._positionFrequency = value;
        }

        public float rotationFrequency
        {
            get => rotate._rotationFrequency;
            set => rotate._rotationFrequency = value;
        }

        public float positionAmplitude
        {
            get => move._positionAmplitude;
            set => move._positionAmplitude = value;
        }

        public float rotationAmplitude
        {
            get => rotate._rotationAmplitude;
            set => rotate._rotationAmplitude = value;
        }

        public Vector3 positionScale
        {
            get => move._positionScale;
            set => move._positionScale = value;
        }

        public Vector3 rotationScale
        {
            get => rotate._rotationScale;
            set => rotate._rotationScale = value;
        }

        public int positionFractalLevel
        {
            get => move._positionFractalLevel;
            set => move._positionFractalLevel = value;
        }

        public int rotationFractalLevel
        {
            get => rotate._rotationFractalLevel;
            set => rotate._rotationFractalLevel = value;
        }

        // コンポーネントのリハッシュ
        public void Rehash()
        {
            // Random starting points in [-10000, 0) keep each axis, and each instance, on a
            // different stretch of the noise.
            for (var i = 0; i < 6; i++)
                _time[i] = Random.Range(-10000.0f, 0.0f);
        }

        private const float _fbmNorm = 4.0f / 3.0f;
        Vector3 _initialPosition;
        Quaternion _initialRotation;
        float[] _time;
        private Rigidbody2D rigid;
        /// <summary>
        /// False means the next step with position noise on captures the rest pose instead of
        /// moving.
        /// </summary>
        private bool init;

        private void OnEnable()
        {
            rigid = GetComponent<Rigidbody2D>();
            init = false;
            // Captured here too, so rotation noise has a base even when position noise never runs.
            _initialRotation = transform.rotation;
            _time = new float[6];
            Rehash();
        }

        public float timeInitScale = 2.0f;

        private Coroutine fadeScale = null;

        public void GetInitPos()
        {
            _initialPosition = transform.position;
            _initialRotation = transform.rotation;
            // Stops the previous fade so two coroutines do not both write currentPositionScale.
            if (fadeScale != null)
            {
                StopCoroutine(fadeScale);
                fadeScale = null;
            }

            fadeScale = StartCoroutine(FadeScale());
        }


        public void FixedUpdate()
        {
            Vector3 v;
            // Fixed step time, so the noise speed does not depend on frame rate.
            var dt = Time.fixedDeltaTime;

            if (move._enablePositionNoise)
            {
                if (!init)
                {
                    GetInitPos();
                    init = true;
                    // The capture step applies no offset; rotation noise is also skipped for this
                    // step.
                    return;
                }


                for (var i = 0; i < 3; i++)
                    _time[i] += move._positionFrequency * dt;


                v = new Vector3(
                    Klak.Math.Perlin.Fbm(_time[0], move._positionFractalLevel),
                    Klak.Math.Perlin.Fbm(_time[1], move._positionFractalLevel),
                    Klak.Math.Perlin.Fbm(_time[2], move._positionFractalLevel)
                );

                // Uses the fading scale, so the offset starts at zero and the object does not jump
                // from its captured pose.
                v = Vector3.Scale(v, move.currentPositionScale);
                v *= move._positionAmplitude * _fbmNorm;

                // Rigidbody2D の場合は MovePosition で物理演算に優しく更新する
                if (rigid)
                    rigid.MovePosition(_initialPosition + v);
                else
                    transform.position = _initialPosition + v;
            }
            else
            {
                // Turning position noise off re-arms capture, so re-enabling it takes the current
                // pose as the new base.
                init = false;
            }

            // The rotation base is taken on enable, and again by GetInitPos in the position
            // branch above.
            if (rotate._enableRotationNoise)
            {
                for (var i = 0; i < 3; i++)
                    _time[i + 3] += rotate._rotationFrequency * dt;

                v = new Vector3(
                    Klak.Math.Perlin.Fbm(_time[3], rotate._rotationFractalLevel),
                    Klak.Math.Perlin.Fbm(_time[4], rotate._rotationFractalLevel),
                    Klak.Math.Perlin.Fbm(_time[5], rotate._rotationFractalLevel)
                );

                // Scaling and normalization
                v = Vector3.Scale(v, rotate._rotationScale);
                v *= rotate._rotationAmplitude * _fbmNorm;

                // Rigidbody2D の場合は MoveRotation で物理演算に優しく更新する
                if (rigid)
                    rigid.MoveRotation((Quaternion.Euler(v) * _initialRotation).eulerAngles.z);
                else
                    transform.rotation = Quaternion.Euler(v) * _initialRotation;
            }
        }

        public IEnumerator FadeScale()
        {
            var time = 0f;
            // Example: with timeInitScale 2, after 1 s the scale is half of _positionScale. If
            // timeInitScale is 0 or less, the loop is skipped and the full scale applies at once.
            while (time < timeInitScale)
            {
                move.currentPositionScale =
                    Vector3.Lerp(Vector3.zero, move._positionScale, time / timeInitScale);
                time += Time.deltaTime;
                yield return null;
            }

            // Sets the exact target, since the last lerp step stops short of 1.
            move.currentPositionScale = move._positionScale;
        }
    }
}
