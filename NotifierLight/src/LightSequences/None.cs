/*
 * Supplies the "None" pattern, which switches the light off by starting a one-step Off sequence on
 * the target device.
 */
namespace NotifierLight.LightSequences
{
    class None : InternalPlugin, ILightSequenceFactory
    {
        /// <summary>
        /// Each read of Instance builds a new NoneParams rather than returning one shared object.
        /// </summary>
        public static LightSequence Instance { get { return new NoneParams(); } }
        LightSequence ILightSequenceFactory.CreateSequence()
        {
            return new NoneParams();
        }

        class NoneParams : LightSequence
        {

            public override string Name
            {
                get { return "None"; }
            }

            public override StopSequenceDelegate Start(IDevice targetDevice)
            {
                return new Builder(1).Off().Build().Start(targetDevice);
            }
        }
    }
}
