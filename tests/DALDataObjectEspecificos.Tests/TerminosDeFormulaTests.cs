/*
 * Checks that TerminosDeFormula.GetTerminos splits a formula at + and - into terms with signs 1 or
 * -1, and returns no terms for null.
 */
using System.Linq;
using Xunit;

namespace DALDataObjectEspecificos.Tests
{
  public class TerminosDeFormulaTests
  {
    [Fact]
    public void GetTerminos_SeparaTerminosConSuSigno()
    {
      var vTerminos = TerminosDeFormula.GetTerminos("A01-B02+C03");
      Assert.Equal(new[] { "A01", "B02", "C03" }, vTerminos.Select(t => t.Termino));
      Assert.Equal(new short[] { 1, -1, 1 }, vTerminos.Select(t => t.Signo));
      Assert.Empty(TerminosDeFormula.GetTerminos(null));
      // With two leading signs, the first term comes out empty instead of being skipped.
      Assert.Equal("", TerminosDeFormula.GetTerminos("+-a")[0].Termino);
    }
  }
}
