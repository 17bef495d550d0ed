using System;
using System.Runtime.Serialization;

[Serializable()]
public sealed class ErrorCodeException : Exception
{
    readonly long errorCode;
    string detail;

    ErrorCodeException()
    {
    }

    ErrorCodeException(string pMessage) : base(pMessage)
    {
    }

    /// <summary>
    /// Restores the error code written by GetObjectData under the same key. Detail is not
    /// serialized, so it is null after a round trip.
    /// </summary>
    protected ErrorCodeException(SerializationInfo pinfo, StreamingContext pcontext) : base(pinfo, pcontext)
    {
        if (pinfo != null)
        {
            errorCode = pinfo.GetInt64(StringTable.aun(-1748542609));
        }
    }

    /// <summary>
    /// The number passed in becomes the error code that GetErrorCode returns.
    /// </summary>
    public ErrorCodeException(long code, string pMessage) : base(pMessage)
    {
        errorCode = code;
    }

    public long GetErrorCode()
    {
        return errorCode;
    }

    public string GetDetail()
    {
        return detail;
    }

    public void SetDetail(string value)
    {
        detail = value;
    }

    public override void GetObjectData(SerializationInfo pinfo, StreamingContext pcontext)
    {
        base.GetObjectData(pinfo, pcontext);
        if (pinfo != null)
        {
            // This key must stay identical to the one read in the serialization constructor.
            pinfo.AddValue(StringTable.aun(-1748542609), GetErrorCode());
        }
    }
}
