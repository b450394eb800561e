using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using HorizontalAlignment = OBMETRO.SmartCard.Client.Plugins.HorizontalAlignment;
using VerticalAlignment = OBMETRO.SmartCard.Client.Plugins.VerticalAlignment;

namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// Serialised start up information that can be passed to plugins to get things 
    /// initialised and working before cards are inserted and wide ranging settings
    /// can be configured.
    /// </summary>
    [Serializable]
    public class StartupPayload
    {
        #region Properties
        /// <summary>
        /// ATR values that plugins should register at start.
        /// </summary>
        public byte[][] RegisteredATRs { get; set; }
        /// <summary>
        /// Name and value settings handed to the plugins.
        /// </summary>
        public KeyValuePair<string, object>[] Settings { get; set; }
        /// <summary>
        /// Asks the plugin to work offline even when a server may be reachable.
        /// </summary>
        public bool PreferOffline { get; set; }
        public string Mode { get; set; }
        public Guid StationID { get; set; }
        /// <summary>
        /// Wait before retrying; the unit is set by the plugin that reads it.
        /// </summary>
        public int RetryTimeout { get; set; }
        /// <summary>
        /// Server URL that ConnectedUrl reports.
        /// </summary>
        public string ConnectedUrl { get; set; }
        public bool CanDisable { get; set; }
        public string DriverName { get; set; }
        /// <summary>
        /// Location of the driver named by DriverName.
        /// </summary>
        public string DriverPath { get; set; }
        /// <summary>
        /// Modes the host offers; Mode holds the one to start in.
        /// </summary>
        public string[] Modes { get; set; }
        #endregion
    }

    /// <summary>
    /// Defines serialised card data and the actions that are required to access any data 
    /// stored on that card's device.
    /// </summary>
    public partial class DataPayload
    {
        #region Properties
        /// <summary>
        /// Card images the data plugin is asked to produce.
        /// </summary>
        public CardImageRequest[] CardImageRequests { get; set; }
        /// <summary>
        /// Text that goes with the payload.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// When set, the transaction for this payload should stop.
        /// </summary>
        public bool AbortTransaction { get; set; }
        /// <summary>
        /// A unique ID number to identify the corrisponding reader.
        /// </summary>
        public Guid ReaderID { get; set; }

        /// <summary>
        /// Data that has been determined by commands in the Command List.
        /// </summary>
        public ArgumentList ArgumentList { get; set; }

        /// <summary>
        /// Information that can be passed as well as the Command or Argument lists to assist
        /// Presenters and Views invoke some formatting.
        /// </summary>
        public Payload[] Payloads { get; set; }

        /// <summary>
        /// The Styles will control the layout and visual attributes for the contents of both 
        /// the Data column.
        /// </summary>
        public PayloadStyle[] Styles { get; set; }
        #endregion
    }

    /// <summary>
    /// A list of Commands and a list of arguments that these commands produce.  Used to keep track
    /// of the progress and continuation of the Command List.
    /// </summary>
    [Serializable]
    public class CommandList
    {
        #region Properties
        /// <summary>
        /// Commands in the order they should run.
        /// </summary>
        public SmartcardCommand[] Commands { get; set; }
        #endregion
    }

    /// <summary>
    /// Mono list of parameters that an unknown amount of commands in a Command List
    /// can add their product to to be passed on to the next Plugin or consuming 
    /// firmware.
    /// </summary>
    [Serializable]
    public class ArgumentList
    {
        #region Properties
        /// <summary>
        /// Values produced by commands, added in the order they run.
        /// </summary>
        public Argument[] Arguments { get; set; }
        #endregion
    }

    /// <summary>
    /// One value that a command in the Command List produced.
    /// </summary>
    [Serializable]
    public class Argument
    {
    }

    /// <summary>
    /// A card image that a data plugin is asked to produce.
    /// </summary>
    [Serializable]
    public class CardImageRequest
    {
    }

    /// <summary>
    /// Part of the payload to show data within the card's portal.
    /// </summary>
    [Serializable]
    public class Payload
    {
        #region Properties
        /// <summary>
        /// Names the Payload so it can be looked up when rendering the payload.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The resultant data from either a Command or anonymously.
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Any styles to be applied to the visualisation of the Data.
        /// </summary>
        public PayloadStyle Style { get; set; }
        #endregion
    }
    /// <summary>
    /// Class to enable rendering of Payloads.  Modelled on HTML table design and implemented in
    /// Presenters and Views.
    /// </summary>
    [Serializable]
    public class PayloadStyle
    {
        #region Properties
        /// <summary>
        /// The background colour for each row.
        /// </summary>
        public Color BackColour { get; set; }
        /// <summary>
        /// Image painted behind the row; Color and Font are reference types too, so one style
        /// object may be shared.
        /// </summary>
        public Image BackImage { get; set; }
        /// <summary>
        /// The foreground colour to be used when rendering the Text.
        /// </summary>
        public Color ForeColour { get; set; }
        /// <summary>
        /// The horizontal alignment of the text within the room available.
        /// </summary>
        public HorizontalAlignment HAlignment { get; set; }
        /// <summary>
        /// The size of the fonts to be used when rendering the text.
        /// </summary>
        public Font Font { get; set; }
        /// <summary>
        /// If this is populated then any partial row above should be merged.
        /// If greater than 0 it overrides the assumed 1 as no merge.
        /// </summary>
        public int MergeCellsX { get; set; }
        /// <summary>
        /// If this is populated then any partial column to the left should be merged.
        /// If greater than 0 it overrides the assumed 1 as no merge.
        /// </summary>
        public int MergeCellsY { get; set; }
        /// <summary>
        /// The vertical alignment of the text within the room available.
        /// </summary>
        public VerticalAlignment VAlignment { get; set; }
        /// <summary>
        /// If True then the text is to be rendered wider than the box designated for it.
        /// </summary>
        public Boolean WordWrap { get; set; }
        #endregion
    }
}
