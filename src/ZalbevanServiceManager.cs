/*
 * Brings the ZalbevanSvc service to a target state: enabling starts it and sets Automatic start,
 * while disabling stops it and sets Manual start. Both public methods hand their targets to one
 * handler. The handler finds the service, changes its status only if it differs, then reads the
 * start mode and sets it if it differs. Progress and errors go to the log delegate given at
 * construction; errors are logged, not thrown, so later steps still run.
 */
using System;
using System.Linq;
using System.ServiceProcess;

namespace Zalbevan
{
	public class ZalbevanServiceManager
	{
		public ZalbevanServiceManager(LogDelegate log) => this._log = log;

		public void EnableService1() => this.HandleService1(ServiceControllerStatus.Running, ServiceStartMode.Automatic);

		public void DisableService1() => this.HandleService1(ServiceControllerStatus.Stopped, ServiceStartMode.Manual);

		private void HandleService1(ServiceControllerStatus requiredStatus, ServiceStartMode requiredStartMode)
		{
			// Case-insensitive match over all installed services; no match yields null, which the
			// using block accepts.
			using (var sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.Equals("ZalbevanSvc", StringComparison.OrdinalIgnoreCase)))
			{
				if (sc == null)
				{
					this._log("Service not installed", null);
					return;
				}

				this._log($"Service status is '{sc.Status}'", null);

				if (sc.Status != requiredStatus)
				{
					try
					{
						if (ServiceControllerStatus.Running == requiredStatus)
						{
							this._log("Starting service", null);
							sc.Start();
							this._log("Service started", null);
						}
						else if (ServiceControllerStatus.Stopped == requiredStatus)
						{
							this._log("Stoping service", null);
							sc.Stop();
							this._log("Service stopped", null);
						}
					}
					catch (Exception ex)
					{
						this._log("Cannot start service", ex);
					}
				}

				// Disabled is the default so that, if reading the mode fails, it differs from both
				// targets and setting is still tried.
				var startMode = ServiceStartMode.Disabled;
				try
				{
					this._log("Getting service start mode", null);
					startMode = sc.GetStartMode();
					this._log($"Service start mode is '{startMode}'", null);
				}
				catch (Exception ex)
				{
					this._log("Cannot get service start mode", ex);
				}

				if (startMode != requiredStartMode)
				{
					try
					{
						this._log($"Setting service to {requiredStartMode} start mode", null);
						sc.SetStartMode(requiredStartMode);
						this._log($"Service set to {requiredStartMode} start mode", null);
					}
					catch (Exception ex)
					{
						this._log($"Cannot set service to {requiredStartMode} start mode", ex);
					}
				}
			}
		}

		private readonly LogDelegate _log;
	}
}
