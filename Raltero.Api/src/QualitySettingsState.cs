/*
 * Holds graphics quality settings in nullable properties that only a constructor can set. The four
 * overloads check different inputs. The level-based one rejects a negative level or shader level
 * and requires a normalized rank. The name-only and rank-only ones check just their name or rank
 * and store the shader level unchecked. Any property an overload does not assign stays null.
 */
namespace Raltero.Api
{
    using Raltero.Utils;

    /// <summary>
    /// Snapshot of graphics quality settings. Each constructor fills a different subset, and unset
    /// fields stay null.
    /// </summary>
    public class QualitySettingsState
    {
        /// <summary>
        /// This is the only overload that sets QualityLevel. Because it takes a plain int, that
        /// property always gets a value here.
        /// </summary>
        public QualitySettingsState(
            int qualityLevel,
            string qualityLevelName,
            float? qualityLevelRank,
            AntiAliasingFilter? antiAliasing,
            int? shaderLevel,
            int? targetFrameRate)
        {
            QualityLevel = Validation.CheckNotNegative(qualityLevel, "qualityLevel");
            QualityRank = Validation.CheckNormalized(qualityLevelRank, "qualityLevelRank");
            // Only this overload validates ShaderLevel. Every other overload stores it unchecked.
            ShaderLevel = Validation.CheckNotNegative(shaderLevel, "shaderLevel");
            QualityLevelName = qualityLevelName;
            AntiAliasing = antiAliasing;
            // No overload checks TargetFrameRate, and the name-only and rank-only overloads leave
            // it null.
            TargetFrameRate = targetFrameRate;
        }

        public QualitySettingsState(
            string qualityLevelName,
            AntiAliasingFilter? antiAliasing,
            int? shaderLevel)
        {
            QualityLevelName = Validation.CheckString(qualityLevelName, "qualityLevelName");
            AntiAliasing = antiAliasing;
            ShaderLevel = shaderLevel;
        }

        /// <summary>
        /// The rank is a non-nullable float here, unlike the nullable rank of the first and last
        /// overloads.
        /// </summary>
        public QualitySettingsState(
            float qualityLevelRank,
            AntiAliasingFilter? antiAliasing,
            int? shaderLevel)
        {
            QualityRank = Validation.CheckNormalized(qualityLevelRank, "qualityLevelRank");
            AntiAliasing = antiAliasing;
            ShaderLevel = shaderLevel;
        }

        public QualitySettingsState(
            string qualityLevelName,
            float? qualityLevelRank, 
            AntiAliasingFilter? antiAliasing,
            int? shaderLevel,
            int? targetFrameRate)
        {
            // Requires a non-empty name and a normalized rank. The shorter overloads check only
            // the name or only the rank.
            QualityLevelName = Validation.CheckNotEmpty(qualityLevelName, "qualityLevelName");
            QualityRank = Validation.CheckNormalized(qualityLevelRank, "qualityLevelRank");
            AntiAliasing = antiAliasing;
            ShaderLevel = shaderLevel;
            TargetFrameRate = targetFrameRate;
        }

        public int? QualityLevel { get; private set; }
        public float? QualityRank { get; private set; }
        public string QualityLevelName { get; private set; }
        public AntiAliasingFilter? AntiAliasing { get; private set; }        
        public int? ShaderLevel { get; private set; }        
        public int? TargetFrameRate { get; private set; }        
    }
}
