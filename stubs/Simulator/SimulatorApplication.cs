// Stand-in for the process simulator that the converter core drives. The simulator is a whole
// host program and is not rebuilt: this application object only starts, quits and makes new cases.
using System;

namespace Simulator
{
    public class SimulatorApplication
    {
        private bool _isRunning;

        public static SimulatorApplication Start()
        {
            return new SimulatorApplication { _isRunning = true };
        }

        public void Quit()
        {
            _isRunning = false;
        }

        public SimulationCase NewCase()
        {
            if (!_isRunning)
            {
                throw new InvalidOperationException("The simulator is not running.");
            }

            return new SimulationCase();
        }
    }
}
