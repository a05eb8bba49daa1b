/*
 * Offers two helpers through one lazily created shared instance, reached through Instance because
 * the constructor is private. LlenarParametro finds the declared size of a named field in the data
 * object built for a paging entity and right-pads a value up to that size. ODBCDataSources reads
 * the data source names registered in the local machine's ODBC registry settings. The two methods
 * share no state.
 */
using System;
using System.Collections.Generic;
using DALDataObject;
using PSIGContracts;
using DALUtils;
using PSIGDatos;

namespace DALDataObjectEspecificos
{
  #region UtilDalDataObjectEspecificos
  public class UtilDalDataObjectEspecificos
  {
    #region Properties

    private static UtilDalDataObjectEspecificos instance;

    #endregion

    #region Constructors

    private UtilDalDataObjectEspecificos()
    {
    }

    #endregion

    /// <summary>
    /// Creates the instance on first read and returns that same one afterwards.
    /// </summary>
    public static UtilDalDataObjectEspecificos Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new UtilDalDataObjectEspecificos();
        }
        return instance;
      }
    }

    /// <summary>
    /// Appends pCaracter once for each position between the value's length and the field size, so
    /// size 5, value "ab" and character "0" give "ab000"; a value already at or past the size comes
    /// back unchanged.
    /// </summary>
    public string LlenarParametro(string pCaracter, string pValor, string pAtributo,
      EntidadPaginar pEntidadPaginar, ConnectionUtils.ConnectionClass pConnectionClass, string pConnectionString, string pEmpresa, Boolean pEsLocal)
    {
      string vResultado = "";
      ConnectionUtils.BufferPSIG vBufferPSIG = ConnectionUtils.BufferPSIG.Instance(pEsLocal, true);
      // Without a connection object the database type comes from pConnectionString; with one, it
      // comes from that object.
      DALDatosEntidades vDALDatosEntidades = new DALDatosEntidades(pConnectionClass == null ? vBufferPSIG.GetTipoBDDiagnosticos(pConnectionString) : pConnectionClass.TipoBaseDatos);

      DBDataObject vDBDataObject;
      if (pConnectionClass == null)
      {
        vDBDataObject = vDALDatosEntidades.GetDBDataObjectFromEntidadPaginar(pEntidadPaginar, vBufferPSIG.GetTipoBDDiagnosticos(pConnectionString));
      }
      else
      {
        vDBDataObject = vDALDatosEntidades.GetDBDataObjectFromEntidadPaginar(pEntidadPaginar, vBufferPSIG.GetTipoBD(pConnectionClass, pEmpresa, false));
      }
      int vTamanio = vDBDataObject.GetFieldDeName(pAtributo).Size;
      int vCantidad = pValor.Length;
      vResultado = pValor;
      for (int i = vCantidad; i < vTamanio; i++)
      {
        vResultado += pCaracter;
      }

      return vResultado;
    }

    /// <summary>
    /// Returns an empty list when any key along Software\ODBC\ODBC.INI\ODBC Data Sources is
    /// missing.
    /// </summary>
    public List<string> ODBCDataSources()
    {
      List<string> vLista = new List<string>();
      using Microsoft.Win32.RegistryKey vKeySoftware = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software");
      if (vKeySoftware != null)
      {
        using Microsoft.Win32.RegistryKey vKeyODBC = vKeySoftware.OpenSubKey("ODBC");
        if (vKeyODBC != null)
        {
          using Microsoft.Win32.RegistryKey vKeyODBC_INI = vKeyODBC.OpenSubKey("ODBC.INI");
          if (vKeyODBC_INI != null)
          {
            Microsoft.Win32.RegistryKey vKey = vKeyODBC_INI.OpenSubKey("ODBC Data Sources");
            if (vKey != null)
            {
              foreach (string vStr in vKey.GetValueNames())
              {
                vLista.Add(vStr);
              }
            }                
            try
            {
              vKey.Close();
            }
            catch
            {
            }
          }
        }
      }
      return vLista;
    }
  }
  #endregion
}
