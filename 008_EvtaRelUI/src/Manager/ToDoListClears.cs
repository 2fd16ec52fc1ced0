using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>The To Do List's own clearing: a form line or an approved payment, one row at a time.</summary>
public static class ToDoListClears
{
    /// <summary>Whether the row can be cleared.</summary>
    public static bool Has(ToDoListRow row) => ToDoListRows.Clears(row);

    /// <summary>The button's tooltip; a payment's copy names the approval rather than a form.</summary>
    public static string Title(ToDoListRow row) => row.FormRecordId is not null
        ? "You have seen it. Clears this line; the form does not change."
        : "You have seen the approval. Clears this row; nothing else changes.";

    /// <summary>The name of what is cleared: the form record and its detail, or the approved payment.</summary>
    public static string Name(ToDoListRow row) => row.FormRecordId is not null
        ? "Clear: " + row.Record + ", " + row.RecordSub
        : "Clear: " + row.Record + " approved";

    /// <summary>Clears the row: a form line by its form record, otherwise an approved payment by its payment.</summary>
    public static async Task ClearAsync(IRaldalioApiClient api, ToDoListRow row)
    {
        // A form line takes precedence when both ids are set; a row with neither sends nothing and
        // returns quietly.
        if (row.FormRecordId is int form)
            await api.ClearFormLineAsync(form);
        else if (row.PaymentInformationId is int payment)
            await api.ClearApprovedPaymentAsync(payment);
    }

    /// <summary>The message for a clear attempt that did not go through, naming which kind it was about.</summary>
    public static string Failed(ToDoListRow row, Exception ex) => (row.FormRecordId is null ? "The approval" : "The form line") + " did not clear. " + ex.ToUserMessage();
}
