/*
 * Describes a render config as a resolution scale paired with four effect toggles, and holds the
 * candidate lists the benchmark walks. Weights turn a config into a score bonus: 28 per unit of
 * resolution scale plus the entries of each enabled effect. Index 0 of each list is the most
 * demanding option and forms the default config.
 */
using UnityEngine;
using System.Collections;

namespace renrovan
{
    public static class RenderSettings
    {
        public static RenderConfig GetDefaultRenderConfig()
        {
            return new RenderConfig(DefaultResolutions[0], DefaultQualities[0]);
        }
        public struct RenderConfig
        {
            public RenderConfig(ResolutionInfo resolution, QualityInfo quality)
            {
                this.resolution = resolution;
                this.quality = quality;
            }

            public ResolutionInfo resolution;
            public QualityInfo quality;
        }

        /// <summary>
        /// Ordered from full resolution down in steps of 0.125; the benchmark moves toward index 0
        /// when fps is high.
        /// </summary>
        public static ResolutionInfo[] DefaultResolutions = new ResolutionInfo[]
        {
            new ResolutionInfo(1),
            new ResolutionInfo(0.875f),
            new ResolutionInfo(0.75f),
            new ResolutionInfo(0.625f),
            new ResolutionInfo(0.5f),
            new ResolutionInfo(0.375f),
            new ResolutionInfo(0.25f),
        };

        // these must match exactly the number of options in QualityInfo.
        private static float[] QualityInfoWeights = { 3.75f, 4.50f, 4.50f, 9f };

        /// <summary>
        /// Each row drops one more effect from the front while bloom stays on, giving weights
        /// 21.75, 18, 13.5 and 9; the benchmark lowers quality by moving down these rows.
        /// </summary>
        public static QualityInfo[] DefaultQualities = new QualityInfo[]
        {
            new QualityInfo(true, true, true, true), //Max
            new QualityInfo(false, true, true, true),
            new QualityInfo(false, false, true, true),
            new QualityInfo(false, false, false, true)
        };

        /// <summary>
        /// One fps adds 5 points, more than the 3.5 one resolution step adds.
        /// </summary>
        public static float FPSWeight = 5f; //multiplying FPS rather than adding cuz it's fine if the user gets a little less FPS

        public struct ResolutionInfo
        {
            public ResolutionInfo(float scale)
            {
                _scale = scale;
            }

            private float _scale;
            public float scale { get { return _scale; } }
            public float weight
            {
                get
                {
                    // Scale 1 weighs 28; scale 0.25 weighs 7.
                    return scale * 28;
                }
            }
        }

        public struct QualityInfo
        {
            public QualityInfo(bool chromatic, bool reflection, bool scanline, bool bloom)
            {
                this.chromatic = chromatic;
                this.reflection = reflection;
                this.scanline = scanline;
                this.bloom = bloom;
            }

            /// <summary>
            /// Reads bits 0 to 3 in the same order as the bool constructor, so the array needs at
            /// least four bits.
            /// </summary>
            public QualityInfo(BitArray b)
            {
                chromatic = b[0];
                reflection = b[1];
                scanline = b[2];
                bloom = b[3];
            }

            public bool chromatic;
            public bool reflection;
            public bool scanline;
            public bool bloom;

            /// <summary>
            /// Sums QualityInfoWeights entries in constructor order (chromatic, reflection,
            /// scanline, bloom): all on is 21.75, none is 0.
            /// </summary>
            public float weight
            {
                get
                {
                    float r = 0;
                    if (chromatic)
                    {
                        r += QualityInfoWeights[0];
                    }
                    if (reflection)
                    {
                        r += QualityInfoWeights[1];
                    }
                    if (scanline)
                    {
                        r += QualityInfoWeights[2];
                    }
                    if (bloom)
                    {
                        r += QualityInfoWeights[3];
                    }
                    return r;
                }
            }
        }
    }
}
