' Stand-in for the host's culture-safe conversions, part of its interface library.

Public Class CIntlSafeConversion
    ' Parses with the invariant culture; on failure returns False and leaves value as it was.
    Public Shared Function TryParseIntSafeDouble(text As String, ByRef value As Double) As Boolean
        Dim parsed As Double
        If Double.TryParse(text, Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, parsed) Then
            value = parsed
            Return True
        End If
        Return False
    End Function
End Class
