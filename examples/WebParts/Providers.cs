using System.ComponentModel;
using System.Data;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace WebPartsExample
{
    /// <summary>
    /// Provides the first row of a table, its fields named by the table's columns, or null for an
    /// empty table, as a list with no current row does.
    /// </summary>
    public class RowProvider : IWebPartRow
    {
        private DataRowView row;

        public RowProvider(DataTable table)
        {
            row = (table.Rows.Count == 0) ? null : table.DefaultView[0];
        }

        public PropertyDescriptorCollection Schema
        {
            get { return TypeDescriptor.GetProperties(row); }
        }

        public void GetRowData(RowCallback callback)
        {
            callback(row);
        }
    }

    /// <summary>
    /// Provides one cell through the old connection events, and keeps the field the consumer asked for.
    /// </summary>
    public class CellProvider : Microsoft.SharePoint.WebPartPages.WebPart
    {
        public string ConsumerFieldDisplayName;

        public void CellConsumerInit(object sender, CellConsumerInitEventArgs e)
        {
            ConsumerFieldDisplayName = e.FieldDisplayName;
        }

        /// <summary>
        /// Does the host's part of the old connection: connects the consumer's registered
        /// interface to this provider, initializes both ends and sends the cell.
        /// </summary>
        public void Connect(Microsoft.SharePoint.WebPartPages.WebPart consumerPart, string interfaceName, object cell)
        {
            consumerPart.EnsureInterfaces();
            ICellConsumer consumer = (ICellConsumer)consumerPart.RegisteredInterfaces[interfaceName];
            consumer.CellConsumerInit += CellConsumerInit;
            consumerPart.PartCommunicationConnect(interfaceName, this, "CellProvider", consumerPart.CanRunAt());
            consumerPart.PartCommunicationInit();

            CellProviderInitEventArgs init = new CellProviderInitEventArgs();
            init.FieldName = "MediaUrl";
            init.FieldDisplayName = "Media URL";
            consumer.CellProviderInit(this, init);

            CellReadyEventArgs ready = new CellReadyEventArgs();
            ready.Cell = cell;
            consumer.CellReady(this, ready);
        }
    }
}
