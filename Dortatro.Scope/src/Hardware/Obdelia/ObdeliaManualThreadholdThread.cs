/*
 * Polls the hardware once per timer tick during manual thresholding and reports the selected
 * channel's minimum and maximum through the callbacks. Each tick clears the digital min/max, reads
 * one live non-bulk frame, then reads the digital values and picks the trace for the configured
 * channel. Hardware, Channel and Callbacks are set-only; without Hardware, each tick does nothing.
 */
using Dortatro.Scope.Common.Library;

namespace Dortatro.Scope.Hardware.Obdelia
{
    class ObdeliaManualThreadholdThread : UpdateThread
    {
        private ObdeliaHardware m_hardware;
        ICallbacks m_callbacks;
        /// <summary>
        /// Defaults to channel 1, the channel that ObdeliaHardware.StartThreshold reconfigures.
        /// </summary>
        ObdeliaSettings.ObdeliaChannelId m_channelId = ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1;

        public ObdeliaManualThreadholdThread()
        {
            TimerInterval = 1000;
        }

        public ObdeliaHardware Hardware
        {
            set { m_hardware = value; }
        }

        public ObdeliaSettings.ObdeliaChannelId Channel
        {
            set { m_channelId = value; }
        }

        public ICallbacks Callbacks
        {
            set { m_callbacks = value; }
        }

        // Called every TimerInterval.
        protected override void Update()
        {
            if (m_hardware != null)
            {
                DigitalValue disp = null;

                // reset the digital min/max before reading new values
                m_hardware.ResetDigitalMinMax();

                bool liveData = true;
                bool bulk = false;
                WaveformList list;
                // Neither the waveform list nor this call's result is used; only the digital
                // values read next feed the callback.
                m_hardware.GetWaveforms(liveData, bulk, out list);
                DigitalValueList digitalList;
                int result = m_hardware.GetDigitalValues(out digitalList);

                // A failed read, or a channel other than 1 or 2, leaves disp null, so nothing is
                // reported on this tick.
                if ((result == 0) && (digitalList != null))
                {
                    switch (m_channelId)
                    {
                        case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_1:
                            disp = digitalList[new TraceId(1)];
                            break;
                        case ObdeliaSettings.ObdeliaChannelId.ObdeliaChannelId_2:
                            disp = digitalList[new TraceId(2)];
                            break;
                        default:
                            disp = null;
                            break;
                    }
                }

                // if not null then update
                if (disp != null && m_callbacks != null)
                {
                    // Only Min and Max of the chosen trace are passed on, each wrapped in a
                    // ThresholdValue.
                    ManualThresholdEventArgs args = new ManualThresholdEventArgs(new ThresholdValue(disp.Min),
                        new ThresholdValue(disp.Max));
                    m_callbacks.CallbackManualThresholdData(args);
                }
            }
        }
    }
}
