/*
 * Holds a product's SKU, price, title and description as plain public string fields.
 */
using System.Xml.Serialization;

public class GoogleProductTemplate  
{
    public string SKU;
    public string price;
    public string title;
    public string description;
}
