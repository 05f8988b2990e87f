/*
 * Lists the kinds of data an input can expect, including None.
 */
namespace SellaNex.Assets.Inputs
{
  public enum IFWInputDataType
  {
    String,
    Number,
    Date,
    Email,
    Url,
    None,
    Char
  }
}
