// Stand-in for the OPC UA client stack (Opc.Ua): replaces StatusCode, the StatusCodes constants (published values),
// ServiceResult and ServiceResultException.
using System;
using System.Linq;
using System.Reflection;

namespace Opc.Ua
{
    /// <summary>
    /// The published status code values used by the client and the stand-in server.
    /// </summary>
    public static class StatusCodes
    {
        /// <summary>
        /// Only these codes are declared, while the OPC UA .NET stack's StatusCodes declares the
        /// whole published list. So here ToString shows any other code only as its hex value.
        /// </summary>
        public const uint Good = 0x00000000;
        public const uint BadCertificateInvalid = 0x80120000;
        public const uint BadCertificateTimeInvalid = 0x80140000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadUserAccessDenied = 0x801F0000;
        public const uint BadIdentityTokenInvalid = 0x80200000;
        public const uint BadIdentityTokenRejected = 0x80210000;
        public const uint BadSessionClosed = 0x80260000;
        public const uint BadNodeIdInvalid = 0x80330000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadAttributeIdInvalid = 0x80350000;
        public const uint BadIndexRangeInvalid = 0x80360000;
        public const uint BadIndexRangeNoData = 0x80370000;
        public const uint BadDataEncodingInvalid = 0x80380000;
        public const uint BadDataEncodingUnsupported = 0x80390000;
        public const uint BadNotReadable = 0x803A0000;
        public const uint BadNotSupported = 0x803D0000;
        public const uint BadNotFound = 0x803E0000;
        public const uint BadNotImplemented = 0x80400000;
        public const uint BadContinuationPointInvalid = 0x804A0000;
        public const uint BadSecurityModeRejected = 0x80540000;
        public const uint BadSecurityPolicyRejected = 0x80550000;
        public const uint BadNotConnected = 0x808A0000;
    }

    public struct StatusCode
    {
        public StatusCode(uint code)
        {
            Code = code;
        }

        public uint Code { get; }

        public static implicit operator StatusCode(uint code)
        {
            return new StatusCode(code);
        }

        public static bool operator ==(StatusCode a, StatusCode b)
        {
            return a.Code == b.Code;
        }

        public static bool operator !=(StatusCode a, StatusCode b)
        {
            return a.Code != b.Code;
        }

        public override bool Equals(object obj)
        {
            return obj is StatusCode other && other.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }

        /// <summary>
        /// The symbolic name of a code declared in <see cref="StatusCodes"/>, else "0x" and the hex value.
        /// </summary>
        public override string ToString()
        {
            uint code = Code;
            FieldInfo field = typeof(StatusCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => (uint)f.GetRawConstantValue() == code);
            return field != null ? field.Name : "0x" + code.ToString("X8");
        }
    }

    public class ServiceResult
    {
        public ServiceResult(StatusCode statusCode, LocalizedText localizedText)
        {
            StatusCode = statusCode;
            LocalizedText = localizedText;
        }

        public StatusCode StatusCode { get; }

        public LocalizedText LocalizedText { get; }

        public override string ToString()
        {
            return LocalizedText?.Text == null ? StatusCode.ToString() : StatusCode + " '" + LocalizedText.Text + "'";
        }
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(uint statusCode, string message)
            : this(new ServiceResult(statusCode, message == null ? null : new LocalizedText(message)))
        {
        }

        private ServiceResultException(ServiceResult result) : base(result.ToString())
        {
            Result = result;
        }

        public uint StatusCode => Result.StatusCode.Code;

        public LocalizedText LocalizedText => Result.LocalizedText;

        public ServiceResult Result { get; }
    }
}
