#region UsingDirectives

using System;
using Raltero.Utils;

#endregion

namespace Raltero.Api
{
    /// <summary>
    /// Basic device state.
    /// </summary>
    public class RalteroDeviceInfo
    {
        #region Constants and Fields

        /// <summary>
        /// Aspect ratios are stored as width/height × 100 truncated, so 133 stands for 4:3 and 177
        /// for 16:9. They must stay in ascending order for the lookup in ToStandardAspectRatio.
        /// </summary>
        private static readonly int[] standardAspectRatios = new int[]
                                                                 {
                                                                     125,
                                                                     133,
                                                                     150,
                                                                     166,
                                                                     177
                                                                 };

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RalteroDeviceInfo"/> class.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <param name="platformVersion">The platform version.</param>
        /// <param name="model">The model.</param>
        /// <param name="device">The device code.</param>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="screenHeight">Height of the screen.</param>
        public RalteroDeviceInfo(MobilePlatform platform, Version platformVersion, String model, String device, int screenWidth, int screenHeight)
        {
            Validation.CheckNotNull(platformVersion, "platformVersion");
            Validation.CheckString(model, "model");
            Validation.CheckString(device, "device");
            Validation.CheckPositive(screenWidth, "screenWidth");
            Validation.CheckPositive(screenHeight, "screenHeight");
            this.Platform = platform;
            this.PlatformVersion = platformVersion;
            this.Model = model;
            this.Device = device;
            // Width is always the longer side, so the aspect ratio is 100 or more and the
            // resolution does not depend on orientation.
            if (screenHeight > screenWidth)
            {
                this.ScreenWidth = screenHeight;
                this.ScreenHeight = screenWidth;
            }
            else
            {
                this.ScreenWidth = screenWidth;
                this.ScreenHeight = screenHeight;
            }
            // The ratio is truncated, not rounded. For example 1136×640 gives 177.5, which becomes
            // 177.
            this.EffectiveAspectRatio = (int)(((float)ScreenWidth / ScreenHeight) * 100);
            this.AspectRatio = ToStandardAspectRatio(EffectiveAspectRatio);
            // The bucket is chosen from the longer side only: 1920 and up is High, 960 to 1919 is
            // Standard, and anything below is Low.
            if (ScreenWidth >= 1920)
            {
                this.Resolution = MobileResolution.High;
            }
            else if (ScreenWidth >= 960)
            {
                this.Resolution = MobileResolution.Standard;
            }
            else
            {
                this.Resolution = MobileResolution.Low;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the platform.
        /// </summary>
        /// <value>The platform.</value>
        public MobilePlatform Platform
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the platform version.
        /// </summary>
        /// <value>The platform version.</value>
        public Version PlatformVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public String Model
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the device code.
        /// </summary>
        /// <value>The device code.</value>
        public String Device
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the width of the screen.
        /// </summary>
        /// <value>The width of the screen.</value>
        public int ScreenWidth
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the height of the screen.
        /// </summary>
        /// <value>The height of the screen.</value>
        public int ScreenHeight
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the aspect ratio.
        /// </summary>
        /// <value>The aspect ratio.</value>
        public int AspectRatio
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the effective aspect ratio.
        /// </summary>
        /// <value>The effective aspect ratio.</value>
        public int EffectiveAspectRatio
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the resolution.
        /// </summary>
        /// <value>The resolution.</value>
        public MobileResolution Resolution
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the largest standard ratio that is not above the effective one. Example: 170
        /// stops at index 4 (177), which gives index 3 and so 166. Values below 125 clamp to 125,
        /// and values of 177 or more give 177.
        /// </summary>
        private int ToStandardAspectRatio(int effectiveAspectRatio)
        {
            int result = 0;
            for (; result < standardAspectRatios.Length; result++)
            {
                if (effectiveAspectRatio < standardAspectRatios[result])
                {
                    break;
                }
            }
            result = Math.Max(0, result - 1);
            return standardAspectRatios[result];
        }

        #endregion
    }
}
