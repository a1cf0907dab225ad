/*
 * Declares the add-in's commands as an enum, with a title and icon on the enum type for the group
 * and on each member for its button. The Xarial.XCad attributes carry the display text and name a
 * static Icons property through nameof. Every member therefore needs a Bitmap property of the same
 * name on Icons, or the reference does not compile. The titles are Chinese UI text, for example
 * 保存PDF for SavePDF.
 */
using GalroLio.Sw.Properties;
using Xarial.XCad.Base.Attributes;

namespace GalroLio.Sw
{
    /// <summary>
    /// These type-level attributes label the command group itself and give it the logo128 image.
    /// </summary>
    [Title("电气柜智能研发设计平台"), Icon(typeof(Icons), nameof(Icons.logo128))]
    public enum Commands
    {
        /// <summary>
        /// Here the title and the member name differ: the title means "open working directory". The
        /// icon is looked up by the member name, not by the title.
        /// </summary>
        [Title("打开工作目录"), Icon(typeof(Icons), nameof(Icons.OpenWikiLink))]
        OpenWikiLink,
        [Title("对齐尺寸"), Icon(typeof(Icons), nameof(Icons.AlignDimension))]
        AlignDimension,
        [Title("外形尺寸标注"), Icon(typeof(Icons), nameof(Icons.OutlineDimension))]
        OutlineDimension,
        [Title("图纸尺寸标注"), Icon(typeof(Icons), nameof(Icons.DrawingSheetDimension))]
        DrawingSheetDimension,
        [Title("折弯标记线"), Icon(typeof(Icons), nameof(Icons.CreateBendMarkLine))]
        CreateBendMarkLine,
        [Title("保存DWG"), Icon(typeof(Icons), nameof(Icons.SaveDWG))]
        SaveDWG,
        [Title("保存PDF"), Icon(typeof(Icons), nameof(Icons.SavePDF))]
        SavePDF,
        [Title("保存DXF"), Icon(typeof(Icons), nameof(Icons.SaveDXF))]
        SaveDXF,
        [Title("保存JPG"), Icon(typeof(Icons), nameof(Icons.SaveJPG))]
        SaveJPG,
        [Title("保存STP"), Icon(typeof(Icons), nameof(Icons.SaveStp))]
        SaveStp,
        [Title("保存EASM"), Icon(typeof(Icons), nameof(Icons.SaveEASM))]
        SaveEASM,
        [Title("保存EPRT"), Icon(typeof(Icons), nameof(Icons.SaveEPRT))]
        SaveEPRT,
        /// <summary>
        /// The title means "export flat DWG", even though the member is named FoldAsDWG.
        /// </summary>
        [Title("导出展开DWG"), Icon(typeof(Icons), nameof(Icons.FoldAsDWG))]
        FoldAsDWG,
        [Title("导出BOM"), Icon(typeof(Icons), nameof(Icons.BomLocal))]
        BomLocal,
        [Title("简易折弯表"), Icon(typeof(Icons), nameof(Icons.BendTable))]
        BendTable,
        [Title("更新展开尺寸"), Icon(typeof(Icons), nameof(Icons.RefreshUnfoldSize))]
        RefreshUnfoldSize,
        [Title("更新工程图"), Icon(typeof(Icons), nameof(Icons.UpdateDrawing))]
        UpdateDrawing,
        [Title("批量转换"), Icon(typeof(Icons), nameof(Icons.BatchConvert))]
        BatchConvert,
        [Title("钣金工程图"), Icon(typeof(Icons), nameof(Icons.SheetMetalDrawing))]
        SheetMetalDrawing,
        [Title("总装工程图"), Icon(typeof(Icons), nameof(Icons.AssemblyDrawing))]
        AssemblyDrawing,
        [Title("批量钣金工程图"), Icon(typeof(Icons), nameof(Icons.BatchDrawing))]
        BatchDrawing,
        [Title("箱体工程图"), Icon(typeof(Icons), nameof(Icons.SubAssemblyDrawing))]
        SubAssemblyDrawing,
        [Title("关闭所有文档"), Icon(typeof(Icons), nameof(Icons.CloseAll))]
        CloseAll,
        [Title("合并DWG"), Icon(typeof(Icons), nameof(Icons.DwgMerge))]
        DwgMerge,
        [Title("合并PDF"), Icon(typeof(Icons), nameof(Icons.PdfMerge))]
        PdfMerge,
        [Title("合并展开DWG"), Icon(typeof(Icons), nameof(Icons.FoldingDwgMerge))]
        FoldingDwgMerge,
        /// <summary>
        /// Settings is the name of this member and also of an Icons property;
        /// nameof(Icons.Settings) is qualified, so it resolves against Icons and not against this
        /// enum.
        /// </summary>
        [Title("设置"), Icon(typeof(Icons), nameof(Icons.Settings))]
        Settings,
        [Title("关闭所有文件夹"), Icon(typeof(Icons), nameof(Icons.CloseAllFolder))]
        CloseAllFolder,
        [Title("更新钣金折弯"), Icon(typeof(Icons), nameof(Icons.SheetMetalUpdater))]
        SheetMetalUpdater,
        /// <summary>
        /// To add a command, give the new member both attributes and add an Icons property with
        /// exactly the same name.
        /// </summary>
        [Title("报表工具"), Icon(typeof(Icons), nameof(Icons.ReportTools))]
        ReportTools,
    }
}
