' Stand-in for the host application, which can't be had here: it keeps the input and result
' scalars and arrays that its caller sets, and raises the host's events when told to.
' A change of units is: set the arrays again with another uom and factor, then RaiseUnitUpdated.

Public Class StandInATVApp
    Implements IATVApp

    Private ReadOnly scalars As New Dictionary(Of String, ATVScalar)
    Private ReadOnly resultScalars As New Dictionary(Of String, ATVScalar)
    Private ReadOnly arrays As New Dictionary(Of String, ATVArray)
    Private ReadOnly resultArrays As New Dictionary(Of String, ATVArray)

    Public Event DataChecked() Implements IATVApp.DataChecked
    Public Event RunFinished() Implements IATVApp.RunFinished
    Public Event UnitUpdated(unitCode As Short) Implements IATVApp.UnitUpdated

    Public Sub SetScalar(name As String, value As String)
        scalars(name) = New ATVScalar(value)
    End Sub

    Public Sub SetResultScalar(name As String, value As String)
        resultScalars(name) = New ATVScalar(value)
    End Sub

    ' siValues are the values in SI; szValues gives them times factor, in the unit uom.
    Public Sub SetArray(name As String, uom As String, factor As Double, ParamArray siValues As String())
        arrays(name) = New ATVArray(uom, factor, siValues)
    End Sub

    Public Sub SetResultArray(name As String, uom As String, factor As Double, ParamArray siValues As String())
        resultArrays(name) = New ATVArray(uom, factor, siValues)
    End Sub

    Public Function GetScalar(name As String, Optional index As Integer = 0) As ATVScalar Implements IATVApp.GetScalar
        Return scalars(name)
    End Function

    Public Function GetResultScalar(name As String, Optional index As Integer = 0) As ATVScalar Implements IATVApp.GetResultScalar
        Return resultScalars(name)
    End Function

    Public Function GetArray(name As String, Optional flag As Boolean = False) As ATVArray Implements IATVApp.GetArray
        Return arrays(name)
    End Function

    Public Function GetResultArray(name As String, Optional flag As Boolean = False) As ATVArray Implements IATVApp.GetResultArray
        Return resultArrays(name)
    End Function

    Public Sub RaiseDataChecked()
        RaiseEvent DataChecked()
    End Sub

    Public Sub RaiseRunFinished()
        RaiseEvent RunFinished()
    End Sub

    Public Sub RaiseUnitUpdated(code As Short)
        RaiseEvent UnitUpdated(code)
    End Sub
End Class
