/*
 * Holds a purchase's order id, package name, SKU and developer payload as public strings.
 */
using System.Xml.Serialization;

public class GooglePurchaseTemplate  {

    public string orderId;
    public string packageName;
    public string SKU;
    public string developerPayload;

}
