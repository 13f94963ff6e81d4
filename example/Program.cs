// Stand-in for the host ERP: login, session and document, and one call of a CHello method.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using csharp.activex.sample;

public class Operator { public string Akronim = "ADMIN"; }
public class Login { public Operator OperatorParam = new Operator(); }
public class Element { public int TowarID; public decimal Ilosc; }
/// <summary>
/// Appends a fresh Element and returns that same instance, so the caller can fill it in place.
/// </summary>
public class Elementy : List<Element> { public Element AddNew() { Add(new Element()); return this[Count - 1]; } }
public class Dokument { public Elementy Elementy = new Elementy(); }
public class Sesja
{
    public Dokument Dokument = new Dokument();
    /// <summary>
    /// Writes one line per element to the console, e.g. "Save: TowarID=5 Ilosc=2".
    /// </summary>
    public void Save() { foreach (Element e in Dokument.Elementy) Console.WriteLine("Save: TowarID=" + e.TowarID + " Ilosc=" + e.Ilosc); }
}

public static class OptimaHost
{
    [STAThread]
    public static void Main(string[] args)
    {
        // args[0] is the IHello method name; the remaining arguments supply, in order, the
        // parameters that the host does not fill itself.
        MethodInfo metoda = typeof(IHello).GetMethod(args[0]);
        Sesja sesja = new Sesja();
        List<object> wartosci = new List<object>();
        int a = 1;
        // Parameters named login, Sesja or dokument receive host objects. Every other parameter
        // takes the next argument, converted with the invariant culture. For example, with
        // arguments "X 7 1.5" and parameters (int, decimal), the values are 7 and 1.5m.
        foreach (ParameterInfo p in metoda.GetParameters())
            wartosci.Add(p.Name == "login" ? new Login() : p.Name == "Sesja" ? sesja : p.Name == "dokument" ? (object)sesja.Dokument
                : Convert.ChangeType(args[a++], p.ParameterType, CultureInfo.InvariantCulture));
        Console.WriteLine(metoda.Invoke(new CHello(), wartosci.ToArray()));
    }
}
