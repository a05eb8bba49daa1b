/*
 * Row classes for the tables that hold views, the types of each view, the views of each role, the
 * rubros opened by view and the balance pointers per view. Each class declares one CCustomField
 * property per column and passes its table and key columns to the DBDataObject constructor. That
 * constructor creates each field by reflection, names its column by lowercasing the property name
 * and takes its Size from the Largo attribute.
 */
using DALDataObject;

namespace DBClases
{
  /// <summary>Row of table vistas: views.</summary>
  public class DBVista : DBDataObject
  {
    /// <summary>
    /// Size becomes 10; without the attribute it would stay 0.
    /// </summary>
    [Largo(10)]
    public CStringField Vista { get; set; }

    [Largo(50)]
    public CStringField Nombre { get; set; }

    public DBVista(TipoBD pTipoBD) : base(pTipoBD, "vistas", "vista") { }
  }

  /// <summary>Row of table tipo_por_vista: types of each view.</summary>
  public class DBTipo_Por_Vista : DBDataObject
  {
    [Largo(10)]
    public CStringField Vista { get; set; }

    [Largo(10)]
    public CStringField Tipo { get; set; }

    /// <summary>
    /// The key has two columns, vista and tipo, so one view can hold several types.
    /// </summary>
    public DBTipo_Por_Vista(TipoBD pTipoBD) : base(pTipoBD, "tipo_por_vista", "vista", "tipo") { }
  }

  /// <summary>Row of table roles_vistas: views of each role.</summary>
  public class DBRoles_Vistas : DBDataObject
  {
    [Largo(10)]
    public CStringField Rol { get; set; }

    [Largo(10)]
    public CStringField Vista { get; set; }

    public DBRoles_Vistas(TipoBD pTipoBD) : base(pTipoBD, "roles_vistas", "rol", "vista") { }
  }

  /// <summary>Row of table plan_de_cuentas_vistas: rubros opened by view.</summary>
  public class DBPlan_de_Cuentas_Vistas : DBDataObject
  {
    [Largo(10)]
    public CStringField Rubro { get; set; }

    [Largo(10)]
    public CStringField Vista { get; set; }

    public DBPlan_de_Cuentas_Vistas(TipoBD pTipoBD) : base(pTipoBD, "plan_de_cuentas_vistas", "rubro", "vista") { }
  }

  /// <summary>Row of table saldos_por_vistas: balance pointers per rubro, view and code.</summary>
  public class DBSaldos_por_Vistas : DBDataObject
  {
    [Largo(10)]
    public CStringField Rubro { get; set; }

    [Largo(10)]
    public CStringField Vista { get; set; }

    [Largo(15)]
    public CStringField Codigo1 { get; set; }

    [Largo(15)]
    public CStringField Codigo2 { get; set; }

    [Largo(15)]
    public CStringField Codigo3 { get; set; }

    [Largo(15)]
    public CStringField Codigo4 { get; set; }

    [Largo(15)]
    public CStringField Codigo5 { get; set; }

    [Largo(15)]
    public CStringField Codigo6 { get; set; }

    /// <summary>
    /// With no Largo attribute, Puntero keeps Size 0.
    /// </summary>
    public CIntField Puntero { get; set; }

    /// <summary>
    /// The key is rubro, vista and codigo1 only; codigo2 to codigo6 are plain fields.
    /// </summary>
    public DBSaldos_por_Vistas(TipoBD pTipoBD) : base(pTipoBD, "saldos_por_vistas", "rubro", "vista", "codigo1") { }
  }
}
