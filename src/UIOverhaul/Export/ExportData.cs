// Everything the PDF report shows, gathered by ExportManager and read by PdfReportBuilder.
using System;
using System.Collections.Generic;
using UIOverhaul.GroundArea;

namespace UIOverhaul.Export
{
    public class ExportData
    {
        public string ProjectName;
        public DateTime Date;
        public string UserName;
        public string UserFirm;
        public string UserPhone;
        public string UserEmail;
        public byte[] LogoPng;
        public byte[] ScreenshotPng;
        /// <summary>Product code → number of placed objects.</summary>
        public Dictionary<string, int> Products;
        public AreaSummary AreaSummary;
        /// <summary>Display names parallel to AreaSummary.Materials.</summary>
        public string[] MaterialDisplayNames;
    }
}
