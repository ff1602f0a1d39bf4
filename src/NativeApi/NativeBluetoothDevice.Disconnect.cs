namespace Zalbevan
{
    partial class NativeBluetoothDevice
    {
        /// <summary>
        /// Releases what Connect got, in reverse order; a device connected halfway, or not at all,
        /// is released as far as it got.
        /// </summary>
        public void Disconnect()
        {
            if (this._characteristicTx != null)
            {
                this._characteristicTx.ValueChanged -= this.OnCharacteristicTxValueChanged;
                this._characteristicTx = null;
            }
            this._characteristicRx = null;

            this._service?.Dispose();
            this._service = null;

            if (this._device != null)
            {
                this._device.ConnectionStatusChanged -= this.OnDeviceConnectionStatusChanged;
                // Disposing the last reference to the device ends the connection.
                this._device.Dispose();
                this._device = null;
                Tracer.Trace($"Disconnected from {this._bluetoothAddress}");
            }
        }
    }
}
