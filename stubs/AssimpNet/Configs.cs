// Stands in for Assimp.Configs of AssimpNet: import settings handed to the importer by name.
namespace Assimp.Configs
{
    /// <summary>
    /// A config only carries a name and a value here, and the stub importer never applies it,
    /// unlike AssimpNet.
    /// </summary>
    public abstract class PropertyConfig
    {
        protected PropertyConfig(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public sealed class NormalSmoothingAngleConfig : PropertyConfig
    {
        public const string NormalSmoothingAngleConfigName = "PP_GSN_MAX_SMOOTHING_ANGLE";

        public NormalSmoothingAngleConfig(float angle)
            : base(NormalSmoothingAngleConfigName, angle)
        {
        }
    }

    public sealed class TerragenComputeTexCoordsConfig : PropertyConfig
    {
        public const string TerragenComputeTexCoordsConfigName = "IMPORT_TER_MAKE_UVS";

        public TerragenComputeTexCoordsConfig(bool computeTexCoords)
            : base(TerragenComputeTexCoordsConfigName, computeTexCoords)
        {
        }
    }

    public sealed class MeasureTimeConfig : PropertyConfig
    {
        public const string MeasureTimeConfigName = "GLOB_MEASURE_TIME";

        public MeasureTimeConfig(bool measureTime)
            : base(MeasureTimeConfigName, measureTime)
        {
        }
    }
}
