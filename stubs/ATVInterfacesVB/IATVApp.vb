' Stand-in for the host application's interface library: the interface through which the host
' hands its exchanger data and events to CoilWoundDiagrams, with only the members that it calls.
' Array indexes are 1-based.

Public Interface IATVApp
    Event DataChecked()
    Event RunFinished()
    Event UnitUpdated(unitCode As Short)

    Function GetScalar(name As String, Optional index As Integer = 0) As ATVScalar
    Function GetResultScalar(name As String, Optional index As Integer = 0) As ATVScalar
    Function GetArray(name As String, Optional flag As Boolean = False) As ATVArray
    Function GetResultArray(name As String, Optional flag As Boolean = False) As ATVArray
End Interface

Public Class ATVScalar
    Public szValue As String

    Public Sub New(value As String)
        szValue = value
    End Sub
End Class

Public Class ATVArray
    Private ReadOnly siValues As String()
    Private ReadOnly factor As Double

    Public ReadOnly Property Uom As String

    Public Sub New(uom As String, factor As Double, siValues As String())
        Me.Uom = uom
        Me.factor = factor
        Me.siValues = siValues
    End Sub

    ' The value as set, in SI.
    Public ReadOnly Property szValuesPureSI(index As Integer) As String
        Get
            Return siValues(index - 1)
        End Get
    End Property

    ' The value in the display unit; a field that is not a number comes back as it is.
    Public ReadOnly Property szValues(index As Integer) As String
        Get
            Dim value As Double
            If Double.TryParse(siValues(index - 1), Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, value) Then
                Return (value * factor).ToString(Globalization.CultureInfo.InvariantCulture)
            End If
            Return siValues(index - 1)
        End Get
    End Property
End Class
