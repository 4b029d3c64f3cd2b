using System.Windows;

namespace Lanmeno.IxnoTo.Process.Controls.FlowDiagramControl
{
    /// <summary>
    /// Struct that contains information about the connector's position within a <see cref="DesignerItem"/>.
    /// </summary>
    internal struct ConnectorInfo
    {
        /// <summary>
        /// Gets or sets the value of the designer item's left coordinate.
        /// </summary>
        /// <value>
        /// The value of the designer item's left coordinate.
        /// </value>
        public double DesignerItemLeft { get; set; }

        /// <summary>
        /// Gets or sets the value of the designer item's top coordinate.
        /// </summary>
        /// <value>
        /// The value of the designer item's top coordinate.
        /// </value>
        public double DesignerItemTop { get; set; }

        /// <summary>
        /// Gets or sets the value of the designer item's size.
        /// </summary>
        /// <value>
        /// The value of the designer item's size.
        /// </value>
        public Size DesignerItemSize { get; set; }

        /// <summary>
        /// Gets or sets point that represents the real position of the connector.
        /// </summary>
        /// <value>
        /// Point that represents the real position of the connector.
        /// </value>
        public Point Position { get; set; }

        /// <summary>
        /// Gets or sets the orientation of the connector.
        /// </summary>
        /// <value>
        /// The orientation of the connector.
        /// </value>
        /// <seealso cref="ConnectorOrientation"/>
        public ConnectorOrientation Orientation { get; set; }
    }
}
