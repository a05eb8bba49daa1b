// Utilidades del camino EF de los contextos que hacen de servidor Seven, sobre SQLite.
using System;
using System.Data.Entity;
using System.Reflection;
using PSIGDatos;

namespace DALUtils
{
  public static class Utiles
  {
    /// <summary>
    /// Tipo de entidad de PsigEntities que se llama como la tabla pTabla (sin distinguir
    /// mayúsculas), para DbContext.Set(Type).
    /// </summary>
    public static Type GetTipoEntidad(string pTabla)
    {
      string vTabla = (pTabla ?? "").Trim();
      foreach (PropertyInfo vPropiedad in typeof(PsigEntities).GetProperties())
      {
        Type vTipo = vPropiedad.PropertyType;
        if (vTipo.IsGenericType && vTipo.GetGenericTypeDefinition() == typeof(DbSet<>)
          && string.Equals(vPropiedad.Name, vTabla, StringComparison.OrdinalIgnoreCase))
        {
          return vTipo.GetGenericArguments()[0];
        }
      }
      throw new ArgumentException("La tabla '" + pTabla + "' no es una entidad de PsigEntities.", "pTabla");
    }
  }
}
