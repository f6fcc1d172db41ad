/*
 * Bundles a joint to insert at, the matching joint in a preset, and that preset into one record
 * with public, settable fields.
 */
namespace AlvoRo
{
    public class AvailablePreset
    {
        public Pair<int, int> InsertJoint;
        public Pair<int, int> PresetJoint;
        public Preset Preset;

        public AvailablePreset(Pair<int, int> insertJoint, Pair<int, int> presetJoint, Preset preset)
        {
            InsertJoint = insertJoint;
            PresetJoint = presetJoint;
            Preset = preset;
        }
    }
}
