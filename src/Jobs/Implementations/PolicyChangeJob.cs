/*
 * Background job that applies a chosen removal policy to the disk currently selected in the
 * hardware device service. The description text follows the policy value, and Work writes that
 * value through a policy service.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;
using Storage;
using MainApp.Services;
using MainApp.Library.Native;

namespace MainApp.Jobs.Implementations
{
    public class PolicyChangeJob : Job
    {
        private HardwareDeviceService _hardwareDevice;
        private PolicyService _policyService;

        public PolicyValue Policy { get { return _policy; } set { _policy = value; } }
        public override String Description
        {
            get
            {
                if (Policy == PolicyValue.OptimizedForPerformance) return Properties.Resources.PolicyJobDescriptionBetterPerformance;
                else if (Policy == PolicyValue.OptimizedForQuickRemoval) return Properties.Resources.PolicyJobDescriptionQuickRemoval;
                // Any other policy value, such as ConfigError, gets an empty description.
                return string.Empty;
            }
        }

        /// <summary>
        /// A new job uses OptimizedForPerformance until Policy is set.
        /// </summary>
        private PolicyValue _policy = PolicyValue.OptimizedForPerformance;

        public PolicyChangeJob()
        {
            _hardwareDevice = IoC.Get<HardwareDeviceService>();

            _policyService = new PolicyService();

        }

        protected override void Work(BackgroundWorker worker, DoWorkEventArgs e)
        {
            IDisk disk = _hardwareDevice.SelectedDisk.Disk;

            // ConfigError ends the job without a write, so the disk's policy stays as it was.
            if (Policy == PolicyValue.ConfigError)
            {
                return;
            }

            _policyService.SetValue(disk, Policy);
        }
    }
}
