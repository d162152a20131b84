using System;
using System.Collections;
using System.Windows.Forms;

/// <summary>
/// Comparer Klasse für die Spaltensortierung.
/// </summary>
public class ListViewColumnSorter : IComparer
{
    /// <summary>
    /// Spaltennummer in der sortiert wird.
    /// </summary>
    private int ColumnToSort;
    /// <summary>
    /// Sortierrichtung.
    /// </summary>
    private SortOrder OrderOfSort;
    /// <summary>
    /// Generisches Objektvergleichsmodul.
    /// </summary>
    private CaseInsensitiveComparer ObjectCompare;

    /// <summary>
    /// Konstruktor initialisiert alle Felder mit der Standardeinstellung.
    /// </summary>
    public ListViewColumnSorter()
    {
        // Column 0 is the item's own text, since SubItems[0] holds it. With SortOrder.None,
        // Compare returns 0 for every pair until Order is set.
        ColumnToSort = 0;
        OrderOfSort = SortOrder.None;
        ObjectCompare = new CaseInsensitiveComparer();
    }

    /// <summary>
    /// Funktion vergleicht zwei gegebene Werte miteinander und es wird nach folgendem Schema zurückgegeben. 
    /// Rückgabe = -1 wenn x kleiner als y ist.
    /// Rückgabe = 0 wenn x gleich y ist
    /// Rückgabe = 1 wenn x größer als y ist
    /// der Vergleich erfolgt zuerst auf das Datumsformat und danach auf Zahlenwert und erst an letzter Stelle auf Texwerte.
    /// Die konvertierten Objektklassen werden überschrieben über die vorgenutzte Objektklasse Object für x und y.
    /// </summary>
    /// <param name="x"> linkes Vergleichsobjekt" </param>
    /// <param name="y"> rechtes Vergleichsobjekt </param>
    /// <returns> (1, 0 oder -1) je nachdem wie der vergleich ist. </returns>
    public int Compare(Object x, Object y)
    {
        int compareResult;
        ListViewItem listviewX, listviewY;

        // Konvertierung der Objekttypen vom Allround Objekt zum ListViewItem
        listviewX = (ListViewItem)x;
        // The casts throw InvalidCastException for anything that is not a ListViewItem. An item
        // with fewer subitems than ColumnToSort + 1 throws ArgumentOutOfRangeException below.
        listviewY = (ListViewItem)y;

        //Konvertierung von Datum falls vorhanden
        DateTime dt1; //DateTime Objekt das den Sortierwert aufnehmen soll aber vorhanden sein muss auch wenn es fehl schlägt.
        if (!DateTime.TryParse(listviewX.SubItems[ColumnToSort].Text, out dt1))
            dt1 = DateTime.MinValue;

        DateTime dt2; //DateTime Objekt das den Sortierwert aufnehmen soll aber vorhanden sein muss auch wenn es fehl schlägt.
        if (!DateTime.TryParse(listviewY.SubItems[ColumnToSort].Text, out dt2))
            dt2 = DateTime.MinValue;

        // Vergleich der beiden Datumsangaben
        compareResult = DateTime.Compare(dt1, dt2);

        // DateTime.MinValue marks "not a date", so date order applies only when both cells parse.
        // A cell whose text parses to MinValue itself is treated the same way.
        if (dt1 == DateTime.MinValue || dt2 == DateTime.MinValue)
        {   //Datum funktioniert nicht also mit Nummern probieren
            //Konvertierung von Nummern falls vorhanden
            decimal num1; //decimal objekt das den Sortierwert aufnehmen soll aber vorhanden sein muss auch wenn es fehl schlägt.
            // decimal.MinValue likewise marks "not a number". If neither cell parses as a date,
            // "100" and "25" compare as numbers, so 25 comes first; a text compare would put "100"
            // first.
            if (!decimal.TryParse(listviewX.SubItems[ColumnToSort].Text, out num1))
                num1 = decimal.MinValue;

            decimal num2; //decimal objekt das den Sortierwert aufnehmen soll aber vorhanden sein muss auch wenn es fehl schlägt.
            if (!decimal.TryParse(listviewY.SubItems[ColumnToSort].Text, out num2))
                num2 = decimal.MinValue;

            // Vergleich der beiden Zahlen 
            compareResult = decimal.Compare(num1, num2);

            // Falls keine Zahlen im Vergleich dann müssen wir uns mit Text arbeiten
            if (num1 == decimal.MinValue || num2 == decimal.MinValue)
                // Vergleich der Textdarstellung der Inhalte
                compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
        }

        //Je nach Sortierrichtung unterschiedlich zurückgeben.
        if (OrderOfSort == SortOrder.Ascending)
        {
            return compareResult;
        }
        else if (OrderOfSort == SortOrder.Descending)
        { //Rückgabe invertieren auf der Basis >< des Vergleiches zweier zahlen.
            // Descending only flips the sign, so equal cells stay equal in both directions.
            return (-compareResult);
        }
        else
        {
            // No sort order makes all items compare equal, whatever the column contents are.
            return 0; // gleich bei keiner Sortierung
        }
    }

    /// <summary>
    /// Bekommt die Nr der sortierten Spalte.
    /// </summary>
    public int SortColumn
    {
        set
        {
            // No range check; an out-of-range column fails only at the next Compare.
            ColumnToSort = value;
        }
        get
        {
            return ColumnToSort;
        }
    }

    /// <summary>
    /// Bekommt die Sortierreihenfolge.
    /// </summary>
    public SortOrder Order
    {
        set
        {
            OrderOfSort = value;
        }
        get
        {
            return OrderOfSort;
        }
    }

}
