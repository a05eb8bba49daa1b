using System;

namespace DALDataObject
{
  /// <summary>
  /// One column value of a DBDataObject: the column (FieldName), the property that holds it
  /// (PropertyName), its CLR type, its text and its width.
  /// </summary>
  public class CCustomField
  {
    public string FieldName { get; set; }

    public string PropertyName { get; set; }

    public Type PropertyType { get; set; }

    public string StrValue { get; set; }

    public int Size { get; set; }

    public CCustomField() { }
  }

  public class CStringField : CCustomField
  {
    public string Value { get; set; }

    public CStringField()
    {
      PropertyType = typeof(string);
    }
  }

  public class CDoubleField : CCustomField
  {
    public double Value { get; set; }

    public CDoubleField()
    {
      PropertyType = typeof(double);
    }
  }

  public class CIntField : CCustomField
  {
    public int Value { get; set; }

    public CIntField()
    {
      PropertyType = typeof(int);
    }
  }

  public class CShortField : CCustomField
  {
    public short Value { get; set; }

    public CShortField()
    {
      PropertyType = typeof(short);
    }
  }

  /// <summary>
  /// Width of a column, for the fields of a DBDataObject.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class LargoAttribute : Attribute
  {
    public int Largo { get; private set; }

    public LargoAttribute(int pLargo)
    {
      Largo = pLargo;
    }
  }
}
