/*
 * Event-argument types for Bluetooth notifications. An abstract base holds the device address
 * given to its constructor. Three subclasses add what each event carries: a connect event adds a
 * name and a raw signal strength, a disconnect event adds nothing, and a data event adds a byte
 * array.
 */
namespace Zalbevan
{
    using System;

    public abstract class NativeBluetoothEventArgs
        : EventArgs
    {
        public String BluetoothAddress { get; }

        public NativeBluetoothEventArgs(String bluetoothAddress) => this.BluetoothAddress = bluetoothAddress;
    }

    public class NativeBluetoothConnectedEventArgs
        : NativeBluetoothEventArgs
    {
        public String Name { get; }

        /// <summary>
        /// A signed 16-bit value, stored exactly as passed with no conversion or range check.
        /// </summary>
        public Int16 RawSignalStrengthInDBm { get; }

        public NativeBluetoothConnectedEventArgs(String bluetoothAddress, String name, Int16 rawSignalStrengthInDBm)
            : base(bluetoothAddress)
        {
            this.Name = name;
            this.RawSignalStrengthInDBm = rawSignalStrengthInDBm;
        }
    }

    public class NativeBluetoothDisconnectedEventArgs
        : NativeBluetoothEventArgs
    {
        public NativeBluetoothDisconnectedEventArgs(String bluetoothAddress)
            : base(bluetoothAddress)
        { }
    }

    public class NativeBluetoothDataReceivedEventArgs
        : NativeBluetoothEventArgs
    {
        /// <summary>
        /// Holds the array reference given to the constructor; the constructor does not copy it.
        /// </summary>
        public Byte[] Data { get; }

        public NativeBluetoothDataReceivedEventArgs(String bluetoothAddress, Byte[] data)
            : base(bluetoothAddress)
        {
            this.Data = data;
        }
    }
}
