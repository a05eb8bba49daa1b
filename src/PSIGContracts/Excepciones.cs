using System;

namespace PSIGContracts
{
  /// <summary>Error on document parameters, with a numeric code.</summary>
  public class ParamDocException : Exception
  {
    public int Codigo { get; }

    public ParamDocException(int pCodigo, string pMensaje)
      : base(pMensaje)
    {
      Codigo = pCodigo;
    }
  }

  /// <summary>Error on price lists, with a numeric code.</summary>
  public class LisPreException : Exception
  {
    public int Codigo { get; }

    public LisPreException(int pCodigo, string pMensaje)
      : base(pMensaje)
    {
      Codigo = pCodigo;
    }
  }

  /// <summary>Error on rubros, with a numeric code.</summary>
  public class RubroException : Exception
  {
    public int Codigo { get; }

    public RubroException(int pCodigo, string pMensaje)
      : base(pMensaje)
    {
      Codigo = pCodigo;
    }
  }

  /// <summary>Error on codes, with a numeric code.</summary>
  public class CodigoException : Exception
  {
    public int Codigo { get; }

    public CodigoException(int pCodigo, string pMensaje)
      : base(pMensaje)
    {
      Codigo = pCodigo;
    }
  }

  /// <summary>Error on articles, with a numeric code.</summary>
  public class ArticuloException : Exception
  {
    public int Codigo { get; }

    public ArticuloException(int pCodigo, string pMensaje)
      : base(pMensaje)
    {
      Codigo = pCodigo;
    }
  }

  /// <summary>Error on families, with a numeric code.</summary>
  public class FamiliaException : Exception
  {
    public int Codigo { get; }

    public FamiliaException(int pCodigo, string pMensaje)
      : base(pMensaje)
    {
      Codigo = pCodigo;
    }
  }
}
