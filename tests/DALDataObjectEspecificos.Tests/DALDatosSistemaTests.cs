/*
 * Checks the BufferPSIG cache, which DALDatosEntidades reads fill and DALDatosSistema measures and
 * clears. A read adds its rows to the buffer size. A repeated read with the same arguments keeps
 * returning the cached rows after the table changes. Only BorrarBuffer with true brings the size
 * back and lets the new row be read.
 */
using System.Linq;
using ConnectionUtils;
using DALDataObject;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  /// <summary>
  /// Job Y1: upkeep of the BufferPSIG cache.
  /// </summary>
  public class DALDatosSistemaTests
  {
    [Fact]
    public void Y1_ElBufferCreceYBorrarUnOrigenMuestraLasFilasNuevas()
    {
      Db.Ejecutar("DELETE FROM codigos_cfg WHERE posicion IN (41, 42)",
        "INSERT INTO codigos_cfg (posicion, nombre) VALUES (41, 'Y1 uno')");
      DALDatosSistema vSistema = new DALDatosSistema();
      DALDatosEntidades vDal = new DALDatosEntidades(TipoBD.PostgreSql);
      ConnectionClass vConexion = Db.Conectar();
      vSistema.BorrarBuffer("codigos_cfg", true);
      long vAntes = vSistema.GetBufferSize(true);
      int vFilas = vDal.GetAtributosCodificablesCodigo(vConexion, "Y1", true).Count;
      // The size grows by exactly the number of rows that read returned.
      Assert.Equal(vAntes + vFilas, vSistema.GetBufferSize(true));

      Db.Ejecutar("INSERT INTO codigos_cfg (posicion, nombre) VALUES (42, 'Y1 dos')");
      Assert.DoesNotContain(vDal.GetAtributosCodificablesCodigo(vConexion, "Y1", true), c => c.Posicion.Value == 42);
      // "Y1B" has not been read before, so this read goes to the table and already sees posicion
      // 42.
      Assert.Contains(vDal.GetAtributosCodificablesCodigo(vConexion, "Y1B", true), c => c.Posicion.Value == 42);
      vSistema.BorrarBuffer("codigos_cfg", false);
      // Clearing with false leaves the "Y1" entry in place, so 42 is still missing.
      Assert.DoesNotContain(vDal.GetAtributosCodificablesCodigo(vConexion, "Y1", true), c => c.Posicion.Value == 42);

      vSistema.BorrarBuffer("codigos_cfg", true);
      // With true the size returns to vAntes, and the "Y1" read now sees row 42 with its name.
      Assert.Equal(vAntes, vSistema.GetBufferSize(true));
      Assert.Contains(vDal.GetAtributosCodificablesCodigo(vConexion, "Y1", true), c => c.Posicion.Value == 42 && c.Nombre.Value == "Y1 dos");
    }
  }
}
