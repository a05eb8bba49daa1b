using DALDataObject;

namespace DBClases
{
  /// <summary>Row of table param_sistema: system parameters (single row).</summary>
  public class DBParam_Sistema : DBDataObject
  {
    [Largo(10)]
    public CStringField MoneSis { get; set; }

    public CIntField MMMEjer { get; set; }

    public DBParam_Sistema() : base(TipoBD.NADA, "param_sistema", "monesis") { }
  }

  /// <summary>Row of table param_control: control parameters (single row).</summary>
  public class DBParam_Control : DBDataObject
  {
    public CIntField AAAEjer { get; set; }

    public DBParam_Control(TipoBD pTipoBD) : base(pTipoBD, "param_control") { }
  }
}
