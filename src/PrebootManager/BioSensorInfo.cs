/*
 * Holds a read-only description of one biometric sensor unit: its identifiers, type and capability
 * values, and descriptive device strings. The fields are internal so code in this assembly can
 * fill them in, while other code sees only the public getters, which return the stored values as
 * they are, with no checks or conversion.
 */
using System;
using WINBIO;

namespace PrebootManager
{
    public class BioSensorInfo
    {
        internal UInt32 _UnitId;
        internal WINBIO_POOL_TYPE _PoolType;
        internal WINBIO_BIOMETRIC_SENSOR_SUBTYPE _SensorSubType;
        internal WINBIO_CAPABILITIES _Capabilities;
        /// <summary>
        /// The string fields stay null until something in the assembly assigns them, and the
        /// getters below hand that null back unchanged, so callers must allow for missing device
        /// strings.
        /// </summary>
        internal String _DeviceInstanceId;
        internal String _Description;
        internal String _Manufacturer;
        internal String _Model;
        internal String _SerialNumber;
        internal String _FirmwareVersion;

        public UInt32 UnitId
        {
            get
            {
                return _UnitId;
            }
        }

        public WINBIO_POOL_TYPE PoolType
        {
            get
            {
                return _PoolType;
            }
        }

        public WINBIO_BIOMETRIC_SENSOR_SUBTYPE SensorSubType
        {
            get
            {
                return _SensorSubType;
            }
        }

        public WINBIO_CAPABILITIES Capabilities
        {
            get
            {
                return _Capabilities;
            }
        }

        public String Description
        {
            get
            {
                return _Description;
            }
        }

        public String DeviceInstanceId
        {
            get
            {
                return _DeviceInstanceId;
            }
        }

        public String Manufacturer
        {
            get
            {
                return _Manufacturer;
            }
        }

        public String Model
        {
            get
            {
                return _Model;
            }
        }

        public String SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
        }

        public String FirmwareVersion
        {
            get
            {
                return _FirmwareVersion;
            }
        }
    }

}
