using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DALDataObject
{
  /// <summary>
  /// A row of a table: its name, its key columns and one field for each column. The subclasses
  /// declare a CCustomField property per column; the column is the property name lowercased.
  /// </summary>
  public class DBDataObject
  {
    public string TableName { get; set; }

    // A field, not a property: the paging code reads it by reflection as a field.
    public List<string> PK;

    public bool Complejo { get; set; }

    public List<CCustomField> Properties { get; set; }

    protected TipoBD gTipoBD;

    public DBDataObject()
    {
      PK = new List<string>();
      Properties = new List<CCustomField>();
    }

    /// <summary>
    /// Object of table pTableName keyed by pPK, with a new field for each CCustomField property
    /// the subclass declares, in declaration order.
    /// </summary>
    protected DBDataObject(TipoBD pTipoBD, string pTableName, params string[] pPK)
      : this()
    {
      gTipoBD = pTipoBD;
      TableName = pTableName;
      PK.AddRange(pPK);
      foreach (PropertyInfo vPropiedad in GetType().GetProperties())
      {
        if (typeof(CCustomField).IsAssignableFrom(vPropiedad.PropertyType))
        {
          CCustomField vCampo = (CCustomField)Activator.CreateInstance(vPropiedad.PropertyType);
          vCampo.PropertyName = vPropiedad.Name;
          vCampo.FieldName = vPropiedad.Name.ToLowerInvariant();
          LargoAttribute vLargo = vPropiedad.GetCustomAttribute<LargoAttribute>();
          vCampo.Size = vLargo == null ? 0 : vLargo.Largo;
          vPropiedad.SetValue(this, vCampo);
          Properties.Add(vCampo);
        }
      }
    }

    public List<string> GetListNameProperties()
    {
      return Properties.Select(vCampo => vCampo.PropertyName).ToList();
    }

    /// <summary>
    /// The field named pName (property or column name, any case); null when there is none.
    /// </summary>
    public CCustomField GetFieldDeName(string pName)
    {
      return Properties.Find(vCampo => string.Equals(vCampo.PropertyName, pName, StringComparison.OrdinalIgnoreCase)
        || string.Equals(vCampo.FieldName, pName, StringComparison.OrdinalIgnoreCase));
    }

    public bool ExistePropertieName(string pName)
    {
      return GetFieldDeName(pName) != null;
    }

    /// <summary>
    /// Adds the fields of pOther that this object lacks (a complex entity joins two tables).
    /// </summary>
    public void UnionDBDataObjects(DBDataObject pOther)
    {
      foreach (CCustomField vCampo in pOther.Properties)
      {
        if (!ExistePropertieName(vCampo.FieldName))
        {
          Properties.Add(vCampo);
        }
      }
    }
  }
}
