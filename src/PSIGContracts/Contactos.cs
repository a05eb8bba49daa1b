/*
 * Defines contact shapes and two ways of grouping them. EmpresaCategorias nests a company's
 * categories, each holding full ContactoCompleto records. CategoriaEmpresas turns that around: it
 * nests each category's companies, each holding only ContactoBase summaries. The four members of
 * ContactoBase also appear in ContactoCompleto with the same names and types.
 */
namespace PSIGContracts
{
  /// <summary>Contact with all its personal and work data.</summary>
  public class ContactoCompleto
  {
    /// <summary>
    /// Codigo appears only in the full form, since ContactoBase has no such member.
    /// </summary>
    public string Codigo { get; set; }
    public string Contacto { get; set; }
    public string Celular { get; set; }
    public string Email { get; set; }
    public string Titulo { get; set; }
    public string Objeto { get; set; }
    public string Sexo { get; set; }
    public string ECivil { get; set; }
    /// <summary>
    /// Address and phone members come in pairs, a Lab and a Part member for each of CPostal,
    /// Depart, Direccion, Interno, Localidad, Pais and Telefono.
    /// </summary>
    public string CPostalLab { get; set; }
    public string CPostalPart { get; set; }
    public string DepartLab { get; set; }
    public string DepartPart { get; set; }
    public string DireccionLab { get; set; }
    public string DireccionPart { get; set; }
    public string InternoLab { get; set; }
    public string InternoPart { get; set; }
    public string LocalidadLab { get; set; }
    public string LocalidadPart { get; set; }
    public string PaisLab { get; set; }
    public string PaisPart { get; set; }
    public string TelefonoLab { get; set; }
    public string TelefonoPart { get; set; }
    /// <summary>
    /// Docu1 to Docu5 are numbered like Tdoc1 to Tdoc5, five of each.
    /// </summary>
    public string Docu1 { get; set; }
    public string Docu2 { get; set; }
    public string Docu3 { get; set; }
    public string Docu4 { get; set; }
    public string Docu5 { get; set; }
    public string Tdoc1 { get; set; }
    public string Tdoc2 { get; set; }
    public string Tdoc3 { get; set; }
    public string Tdoc4 { get; set; }
    public string Tdoc5 { get; set; }
  }

  /// <summary>Contact summary.</summary>
  public class ContactoBase
  {
    public string Contacto { get; set; }
    public string Celular { get; set; }
    public string Email { get; set; }
    public string Titulo { get; set; }
  }

  /// <summary>Company with its categories and their full contacts.</summary>
  public class EmpresaCategorias
  {
    /// <summary>
    /// Empresa is a plain string rather than a nested object, as it is in EmpresaContactos.
    /// </summary>
    public string Empresa { get; set; }
    public CategoriaContactos[] Categorias { get; set; }
  }

  /// <summary>Category with its full contacts.</summary>
  public class CategoriaContactos
  {
    public string Categoria { get; set; }
    public string NombreCategoria { get; set; }
    public ContactoCompleto[] Contactos { get; set; }
  }

  /// <summary>Category with its companies and their contact summaries.</summary>
  public class CategoriaEmpresas
  {
    public string Categoria { get; set; }
    public string NombreCategoria { get; set; }
    public EmpresaContactos[] Empresas { get; set; }
  }

  /// <summary>Company with its contact summaries.</summary>
  public class EmpresaContactos
  {
    public string Empresa { get; set; }
    public ContactoBase[] Contactos { get; set; }
  }
}
