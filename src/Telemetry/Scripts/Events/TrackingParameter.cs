/*
 * A name and value set in the inspector, copied onto a TrackingEvent. The type field decides
 * whether the string or the int is sent, and ConditionalField shows only the matching field.
 */
using Fidelity.Telemetry.Tracking;
using InspectorToolkit;
using System;

namespace Bowser
{
    [Serializable]
    public class TrackingParameter
    {
        public enum ValueType
        {
            stringType,
            intType
        }

        public string parameterName;
        public ValueType type;

        [ConditionalField(nameof(type), false, ValueType.stringType)]
        public string stringValue;

        [ConditionalField(nameof(type), false, ValueType.intType)]
        public int intValue;

        public void AttachToEvent(TrackingEvent trackingEvent)
        {
            switch (type)
            {
                case ValueType.stringType:
                    trackingEvent.AddParameter(parameterName, stringValue);
                    break;
                case ValueType.intType:
                    trackingEvent.AddParameter(parameterName, intValue);
                    break;
                // Reached only for a stored type value outside the two members; the parameter is
                // not added and an error is logged.
                default:
                    BowserLog.LogError($"Unrecognized tracking parameter type for event {trackingEvent}", this);
                    break;
            }
        }
    } 
}
