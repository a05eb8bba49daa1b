/*
 * Splits a formula string into signed terms, where each '+' or '-' starts a new term, and
 * TerminoClass holds each term's text with its sign as 1 or -1.
 */
using System.Collections.Generic;

namespace DALDataObjectEspecificos
{
  public static class TerminosDeFormula
  {
    public static bool CharEsSigno(char pChar)
    {
      return(pChar == '-') || (pChar == '+');
    }

    /// <summary>
    /// Null or empty input gives an empty list.
    /// </summary>
    public static List<TerminoClass> GetTerminos(string pFormula)
    {
      List<TerminoClass> vLista = new List<TerminoClass>();
      while (!string.IsNullOrEmpty(pFormula))
      {
        if (!CharEsSigno(pFormula[0]))
        {
          // A formula without a leading sign gets '+', so "a-b+c" becomes "+a-b+c" and yields a/1,
          // b/-1, c/1; later passes always start at a sign.
          pFormula = "+" + pFormula;
        }
        int vIndice = 1;
        while ((vIndice < pFormula.Length) && (!CharEsSigno(pFormula[vIndice])))
        {
          vIndice++;
        }
        TerminoClass vTermino = new TerminoClass();
        if (pFormula[0] == '+')
        {
          vTermino.Signo = 1;
        }
        else
        {
          vTermino.Signo = -1;
        }
        vTermino.Termino = pFormula.Substring(1, vIndice - 1);
        pFormula = pFormula.Remove(0, vIndice);
        vLista.Add(vTermino);
      }
      return vLista;
    }
  }

  public class TerminoClass
  {
    /// <summary>
    /// Termino.
    /// </summary>
    public string Termino { get; set; }

    /// <summary>
    /// Signo.
    /// </summary>
    public short Signo { get; set; }

    public TerminoClass() { }
  }
}
