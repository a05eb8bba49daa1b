using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace DALDataObject
{
  /// <summary>
  /// Copies the columns of a row into the fields of a DBDataObject with the same column name.
  /// </summary>
  public class UtilDAL
  {
    public UtilDAL() { }

    public void AsignarPropiedades(List<CCustomField> pProps, DataRow pRow)
    {
      foreach (CCustomField vCampo in pProps)
      {
        if (pRow.Table.Columns.Contains(vCampo.FieldName))
        {
          AsignarValor(vCampo, pRow[vCampo.FieldName]);
        }
      }
    }

    public void AsignarPropiedades(List<CCustomField> pProps, DbDataReader pReader)
    {
      Dictionary<string, int> vColumnas = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
      for (int i = 0; i < pReader.FieldCount; i++)
      {
        vColumnas[pReader.GetName(i)] = i;
      }
      foreach (CCustomField vCampo in pProps)
      {
        int vIndice;
        if (vColumnas.TryGetValue(vCampo.FieldName, out vIndice))
        {
          AsignarValor(vCampo, pReader.GetValue(vIndice));
        }
      }
    }

    /// <summary>
    /// The columns of an extra-data row of an invoice line, as trimmed text.
    /// </summary>
    public MasDatos AsignarPropiedadesMasDatosLinea(DataRow pRow)
    {
      MasDatos vMasDatos = new MasDatos();
      foreach (DataColumn vColumna in pRow.Table.Columns)
      {
        vMasDatos.Datos[vColumna.ColumnName] = Utils.Util.Texto(pRow[vColumna], true);
      }
      return vMasDatos;
    }

    private static void AsignarValor(CCustomField pCampo, object pValor)
    {
      // Like the column readers, a NULL reads as empty text and leaves a number as it was.
      pCampo.StrValue = Utils.Util.Texto(pValor, true);
      if (pCampo is CStringField)
      {
        ((CStringField)pCampo).Value = pCampo.StrValue;
      }
      else if (pValor == null || pValor is DBNull)
      {
        return;
      }
      else if (pCampo is CIntField)
      {
        ((CIntField)pCampo).Value = Convert.ToInt32(pValor, CultureInfo.InvariantCulture);
      }
      else if (pCampo is CDoubleField)
      {
        ((CDoubleField)pCampo).Value = Convert.ToDouble(pValor, CultureInfo.InvariantCulture);
      }
      else if (pCampo is CShortField)
      {
        ((CShortField)pCampo).Value = Convert.ToInt16(pValor, CultureInfo.InvariantCulture);
      }
    }
  }

  /// <summary>
  /// Extra data of an invoice line: the columns of its row, by name.
  /// </summary>
  public class MasDatos
  {
    public Dictionary<string, string> Datos { get; set; }

    public MasDatos()
    {
      Datos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
  }
}
