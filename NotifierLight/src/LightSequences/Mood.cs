/*
 * Supplies the "Mood" light pattern, which has no settings, so MoodParams overrides Start itself
 * and builds a new mood sequence on each start, returning that sequence's stop delegate.
 */
namespace NotifierLight.LightSequences
{
    class Mood : InternalPlugin, ILightSequenceFactory
    {
        LightSequence ILightSequenceFactory.CreateSequence()
        {
            return new MoodParams();
        }

        class MoodParams : LightSequence
        {

            public override string Name
            {
                get { return "Mood"; }
            }

            public override StopSequenceDelegate Start(IDevice targetDevice)
            {
                return new Builder().Mood().Build().Start(targetDevice);
            }
             
        }
    }
}
