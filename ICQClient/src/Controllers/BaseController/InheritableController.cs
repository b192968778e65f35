/*
 * Abstract Web API controller base: derived controllers supply a DAO and the CRUD hooks, and this
 * class provides a shared Excel export on top of them. ExportExcel takes its records from
 * GetAsObjectsList or, when that returns null, from the DAO filtered by the request's where
 * clause. It reads a JSON column configuration from the request and builds an .xls sheet with
 * NPOI: a system-name row, a title row, a header row and one row per record. It writes the file
 * under a cache folder and reports the file name and relative URL back through the response.
 * pixel2WidthUnits converts the configured pixel widths into Excel column width units.
 */
using ICQClient.Classes;
using ICQClient.Domain.Dao;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace ICQClient.Controllers.BaseController
{
    /// <summary>
    /// Derived classes pick the database through m_DBIdentifier and the table through Dao, and they
    /// implement the four actions. Errors during export are returned in the QueryRows response
    /// rather than thrown.
    /// </summary>
    public abstract class InheritableController : ApiController
    {
        /// <summary>
        /// The constructor replaces -1 with DBIdentifier.DB_MAIN. ExportExcel opens its connection
        /// with whatever value this holds at call time, so a derived class can point exports at
        /// another database by changing it.
        /// </summary>
        protected int m_DBIdentifier = -1;

        /// <summary>
        /// TABName calls this with a null connection, so an override must cope with null when only
        /// the table name is needed.
        /// </summary>
        protected abstract BaseDao Dao(SQLiteConnection conn);
        protected abstract void DoInsert(SQLiteConnection conn, object data);
        protected abstract void DoUpdate(SQLiteConnection conn, object data);
        protected abstract void DoDelete(SQLiteConnection conn, object data);

        // WebAPI actions
        public abstract QueryRows Get();
        public abstract QueryRows Post(object data);
        public abstract QueryRows Put(object data);
        public abstract QueryRows Delete(object data);

        /// <summary>
        /// One Excel width unit is 1/256 of a character. The code treats every 7 pixels as one full
        /// character (256 units).
        /// </summary>
        private int EXCEL_COLUMN_WIDTH_FACTOR = 256;
        private int UNIT_OFFSET_LENGTH = 7;
        /// <summary>
        /// Indexed by pixels mod 7. Each entry is that remainder times 256/7, rounded down; for
        /// example, 3 pixels gives 109.7, stored as 109.
        /// </summary>
        private int[] UNIT_OFFSET_MAP = new int[] { 0, 36, 73, 109, 146, 182, 219 };

        public InheritableController()
        {
            m_DBIdentifier = DBIdentifier.DB_MAIN;
        }

        /// <summary>
        /// Returns an empty string when the DAO for a null connection is null.
        /// </summary>
        protected virtual string TABName()
        {
            BaseDao dao = this.Dao(null);
            if (dao == null)
            {
                return "";
            }
            return dao.TABName;
        }

        /// <summary>
        /// Does nothing by default. Overrides receive the open connection, the fetched rows and
        /// their count.
        /// </summary>
        public virtual void DoOnAfterGet(System.Data.SQLite.SQLiteConnection connection, System.Collections.Generic.IEnumerable<object> rows, long rowsCount)
        {
	    }

        /// <summary>
        /// Returning null, as this default does, makes ExportExcel query the DAO with the request's
        /// where clause. A non-null list is exported as is, and the where clause is ignored.
        /// </summary>
        protected virtual List<Object> GetAsObjectsList()
        {
            return null;
        }

        /// <summary>
        /// Filled from the JSON string in configData.config. baserowindex is the sheet row of the
        /// column headers, and filenameprefix starts the output file name.
        /// </summary>
        public class ExcelConfig
        {
            public string filenameprefix { get; set; }
            public string title { get; set; }
            public int baserowindex { get; set; }
            public List<ExcelColumn> columns { get; set; }
        }
        /// <summary>
        /// name selects the record value, and an empty name forces the column hidden. width is in
        /// pixels. type picks the cell format and, when empty, is inferred from the data during
        /// export and written back here.
        /// </summary>
        public class ExcelColumn
        {
            public string name { get; set; }
            public string header { get; set; }
            public bool hidden { get; set; }
            public int width { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// configData is read dynamically and must carry a config string and, when no override list
        /// is given, a where string. Every failure inside the try, including a missing config or a
        /// bad file name, ends as success=false with the exception message.
        /// </summary>
        protected virtual void ExportExcel(object configData, ref QueryRows response)
        {
            string sysname = "ICQ";

            // The connection is opened and disposed here even when GetAsObjectsList supplies the
            // data without it.
            using (SQLiteConnection conn = DbCheckAndCreate.GetDBSqlConnection(m_DBIdentifier))
            {
                try
                {
                    List<Object> data = null;

                    data = GetAsObjectsList();
                    if (data == null)
                    {
                        var dao = this.Dao(conn);
                        // A missing where member or a non-string value throws here and becomes a
                        // failed response.
                        var where = (string)((dynamic)configData).where;
                        data = dao.GetByWhereAsObjectsList(where);
                    }

                    var wbDef = new HSSFWorkbook();
                    var workSheet = (NPOI.HSSF.UserModel.HSSFSheet)wbDef.CreateSheet();
                    var dataFormat = (NPOI.HSSF.UserModel.HSSFDataFormat)wbDef.CreateDataFormat();

                    // If config is absent or does not deserialize, later uses of config fail and
                    // are reported through the catch.
                    String configJsonString = (string)((dynamic)configData).config;
                    ExcelConfig config = JSONHelper.Deserialize<ExcelConfig>(configJsonString);

                    // Fixed layout: the system name goes in row 0, row 1 stays empty, and the
                    // table title goes in row 2.
                    int c_row = 0;

                    NPOI.HSSF.UserModel.HSSFFont fontDef_TableTitle = (NPOI.HSSF.UserModel.HSSFFont)wbDef.CreateFont();
                    fontDef_TableTitle.Boldweight = (short)FontBoldWeight.Bold;
                    // Título
                    NPOI.HSSF.UserModel.HSSFCellStyle cellStyleDef_TableTitle = (NPOI.HSSF.UserModel.HSSFCellStyle)wbDef.CreateCellStyle();
                    cellStyleDef_TableTitle.SetFont(fontDef_TableTitle);
                    // System name
                    NPOI.HSSF.UserModel.HSSFRow rowDef_TableTitle = (NPOI.HSSF.UserModel.HSSFRow)workSheet.CreateRow(c_row);
                    NPOI.HSSF.UserModel.HSSFCell cellDef_TableTitle = (NPOI.HSSF.UserModel.HSSFCell)rowDef_TableTitle.CreateCell(0);
                    cellDef_TableTitle.SetCellValue(sysname);
                    cellDef_TableTitle.CellStyle = cellStyleDef_TableTitle;
                    // Table title
                    c_row = 2;

                    rowDef_TableTitle = (NPOI.HSSF.UserModel.HSSFRow)workSheet.CreateRow(c_row);
                    cellDef_TableTitle = (NPOI.HSSF.UserModel.HSSFCell)rowDef_TableTitle.CreateCell(0);
                    cellDef_TableTitle.SetCellValue(config.title);
                    cellDef_TableTitle.CellStyle = cellStyleDef_TableTitle;

                    NPOI.HSSF.UserModel.HSSFFont fontDef_HeaderDef = (NPOI.HSSF.UserModel.HSSFFont)wbDef.CreateFont();
                    fontDef_HeaderDef.Boldweight = (short)FontBoldWeight.Bold;
                    NPOI.HSSF.UserModel.HSSFCellStyle cellStyleDef_HeaderDef = (NPOI.HSSF.UserModel.HSSFCellStyle)wbDef.CreateCellStyle();
                    cellStyleDef_HeaderDef.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;      // BorderStyle
                    cellStyleDef_HeaderDef.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderDef.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderDef.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderDef.SetFont(fontDef_HeaderDef);

                    // The header row index comes from the configuration, so the gap between the
                    // title and the headers is chosen by the caller.
                    c_row = config.baserowindex;
                    rowDef_TableTitle = (NPOI.HSSF.UserModel.HSSFRow)workSheet.CreateRow(c_row);
                    int c_col = 0;
                    foreach (var columnItem in config.columns)
                    {
                        // This change persists in the configuration object, so the data loop below
                        // skips the same columns.
                        if (String.IsNullOrEmpty(columnItem.name))
                            columnItem.hidden = true;

                        // c_col advances only for visible columns, so the sheet has no gaps. With
                        // columns A visible, B hidden and C visible, A lands in sheet column 0 and
                        // C in column 1.
                        if (!columnItem.hidden)
                        {
                            cellDef_TableTitle = (NPOI.HSSF.UserModel.HSSFCell)rowDef_TableTitle.CreateCell(c_col);
                            cellDef_TableTitle.SetCellValue(columnItem.header);
                            cellDef_TableTitle.CellStyle = cellStyleDef_HeaderDef;
                            workSheet.SetColumnWidth(c_col, pixel2WidthUnits(columnItem.width));
                            c_col++;
                        }
                    }
                    // Data rows start directly below the header row.
                    c_row++;

                    // The text style uses a normal-weight font and no number format. The integer
                    // branch reuses it, so integers appear without thousands separators.
                    NPOI.HSSF.UserModel.HSSFCellStyle cellStyleDef_HeaderText = (NPOI.HSSF.UserModel.HSSFCellStyle)wbDef.CreateCellStyle();
                    cellStyleDef_HeaderText.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderText.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderText.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderText.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                    NPOI.HSSF.UserModel.HSSFFont fontDef_HeaderText = (NPOI.HSSF.UserModel.HSSFFont)wbDef.CreateFont();
                    fontDef_HeaderText.Boldweight = (short)FontBoldWeight.Normal;
                    cellStyleDef_HeaderText.SetFont(fontDef_HeaderText);

                    // Used only by the float branch, which shows values such as 1234567.8 as
                    // 1,234,568.
                    NPOI.HSSF.UserModel.HSSFCellStyle cellStyleDef_HeaderNumber = (NPOI.HSSF.UserModel.HSSFCellStyle)wbDef.CreateCellStyle();
                    cellStyleDef_HeaderNumber.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderNumber.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderNumber.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderNumber.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderNumber.DataFormat = dataFormat.GetFormat("#,##0");
                    cellStyleDef_HeaderNumber.SetFont(fontDef_HeaderText);

                    // Applied only to date cells that have a value. Null dates fall back to the
                    // text style.
                    NPOI.HSSF.UserModel.HSSFCellStyle cellStyleDef_HeaderDateTime = (NPOI.HSSF.UserModel.HSSFCellStyle)wbDef.CreateCellStyle();
                    cellStyleDef_HeaderDateTime.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderDateTime.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderDateTime.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderDateTime.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                    cellStyleDef_HeaderDateTime.DataFormat = dataFormat.GetFormat("dd/MM/yyyy");
                    cellStyleDef_HeaderDateTime.SetFont(fontDef_HeaderText);

                    var builtInFormats = NPOI.HSSF.UserModel.HSSFDataFormat.GetBuiltinFormats();

                    // In the default branch, text longer than this is cut to this many characters.
                    int excelMaxLengthText = 32766;
                    String strValue;
                    for (int cR = 0; cR < data.Count; cR++)
                    {
                        dynamic dataCur = data[cR];
                        rowDef_TableTitle = (NPOI.HSSF.UserModel.HSSFRow)workSheet.CreateRow(c_row);
                        c_col = 0;
                        foreach (var columnCur in config.columns)
                        {
                            if (!columnCur.hidden)
                            {
                                cellDef_TableTitle = (NPOI.HSSF.UserModel.HSSFCell)rowDef_TableTitle.CreateCell(c_col);
                                // The value is looked up on the current record by the column name.
                                // Every branch below handles null.
                                object bindIt = ObjectCopier.ObjectGetProperty(dataCur, columnCur.name);

                                String excelType = "";
                                // The type is inferred only while it is empty. Because the result
                                // is written back to the column, the first row with a non-null
                                // Int64, Boolean or String value fixes the type for all later
                                // rows. A null value, or any other CLR type such as Double or
                                // DateTime, leaves it empty, so that row goes through the default
                                // text branch and the next row tries again.
                                if (String.IsNullOrEmpty(columnCur.type))
                                {
                                    var datatype = "";
                                    if (bindIt != null)
                                        datatype = bindIt.GetType().ToString();

                                    switch (datatype)
                                    {
                                        case "System.Int64":
                                            columnCur.type = "integer";
                                            break;
                                        case "System.Boolean":
                                            columnCur.type = "boolean";
                                            break;
                                        case "System.String":
                                            columnCur.type = "string";
                                            break;
                                    }
                                }

                                // Normalizes null to an empty string so the switch falls into the
                                // default branch.
                                if (String.IsNullOrEmpty(columnCur.type))
                                    columnCur.type = "";

                                switch (columnCur.type)
                                {
                                    case "boolean":
                                    case "bool":
                                        // Booleans are written as the text SI or NO, and null is
                                        // written as a single space.
                                        cellDef_TableTitle.SetCellType(CellType.String);
                                        cellDef_TableTitle.CellStyle = cellStyleDef_HeaderText;
                                        if (bindIt != null)
                                            cellDef_TableTitle.SetCellValue((Convert.ToBoolean(bindIt) == true) ? "SI" : "NO");
                                        else
                                            cellDef_TableTitle.SetCellValue(" ");
                                        break;
                                    // A date column must be declared in the configuration, since
                                    // inference never produces "date". The value goes through
                                    // Convert.ToDateTime, so a string that cannot be parsed throws
                                    // and fails the whole export.
                                    case "date":
                                        cellDef_TableTitle.SetCellType(CellType.String);
                                        if (bindIt != null)
                                        {
                                            cellDef_TableTitle.CellStyle = cellStyleDef_HeaderDateTime;
                                            cellDef_TableTitle.SetCellValue(Convert.ToDateTime(bindIt));
                                        }
                                        else
                                        {
                                            cellDef_TableTitle.CellStyle = cellStyleDef_HeaderText;
                                            cellDef_TableTitle.SetCellValue(" ");
                                        }
                                        break;
                                    // Null becomes 0 rather than an empty cell, so missing values
                                    // show as zero.
                                    case "float":
                                        cellDef_TableTitle.SetCellType(CellType.Numeric);
                                        cellDef_TableTitle.CellStyle = cellStyleDef_HeaderNumber;
                                        if (bindIt != null)
                                            cellDef_TableTitle.SetCellValue(Convert.ToDouble(bindIt));
                                        else
                                            cellDef_TableTitle.SetCellValue(0);
                                        break;
                                    // The value is converted to Int64 and stored as a numeric
                                    // cell. Null becomes 0, as in the float branch.
                                    case "integer":
                                    case "int":
                                        cellDef_TableTitle.SetCellType(CellType.Numeric);
                                        cellDef_TableTitle.CellStyle = cellStyleDef_HeaderText;
                                        if (bindIt != null)
                                            cellDef_TableTitle.SetCellValue(Convert.ToInt64(bindIt));
                                        else
                                            cellDef_TableTitle.SetCellValue(0);
                                        break;
                                    // Any other value is written through Convert.ToString. Null
                                    // becomes a single space rather than an empty cell.
                                    default:
                                        cellDef_TableTitle.SetCellType(CellType.String);
                                        cellDef_TableTitle.CellStyle = cellStyleDef_HeaderText;
                                        if (bindIt != null)
                                        {
                                            strValue = Convert.ToString(bindIt);
                                            if (strValue.Length > excelMaxLengthText)
                                                strValue = strValue.Substring(0, excelMaxLengthText);
                                        }
                                        else
                                            strValue = " ";
                                        cellDef_TableTitle.SetCellValue(strValue);
                                        break;
                                }
                                c_col++;
                            }
                        }
                        c_row++;
                    }

                    // The physical cache root comes from the ICQCachePath app setting, or from the
                    // program default when that setting is empty.
                    string path = ConfigurationManager.AppSettings["ICQCachePath"];
                    if (String.IsNullOrEmpty(path))
                        path = ProgramDefinitions.ICQCachePath_Default;

                    string filenameprefix = config.filenameprefix;
                    if (String.IsNullOrEmpty(filenameprefix))
                        filenameprefix = sysname;

                    // The name takes the form prefix_ICQ_yyyy-MM-ddTHH-mm-ss.xls. The sortable "s"
                    // timestamp has its colons swapped for dashes so the name is a valid Windows
                    // file name. Two exports with the same prefix in the same second map to the
                    // same file.
                    String xlsreportname = filenameprefix + "_" + sysname + "_" + DateTime.Now.ToString("s").Replace(":", "-") + ".xls";

                    // A virtual path, "~/cache/ICQ/". It is reused below both to build the
                    // physical folder and to build the returned URL.
                    var toBase = "~/cache/" + sysname + "/";

                    // Replacing "~/cache" with the configured root turns the virtual path into the
                    // physical folder root/ICQ/.
                    var folderOut = toBase.Replace("~/cache", path);
                    if (!System.IO.Directory.Exists(folderOut))
                    {
                        System.IO.Directory.CreateDirectory(folderOut);
                    }
                    // Runs before the new file is written, so this pass never sees the file being
                    // created.
                    OldFilesCleaner.CleanOutPutData(folderOut, 1);

                    // The prefix comes from the request and could contain separators or "..". Both
                    // paths are resolved, and the report must sit inside the output folder; the
                    // trailing separator stops a sibling folder with a longer name from matching.
                    string folderOutFull = Path.GetFullPath(folderOut).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    string xlsreportpath = Path.GetFullPath(Path.Combine(folderOut, xlsreportname));
                    if (!xlsreportpath.StartsWith(folderOutFull, StringComparison.OrdinalIgnoreCase))
                        throw new ArgumentException("Invalid file name prefix.");

                    // FileMode.Create overwrites an existing file with the same name.
                    FileStream sw = new FileStream(xlsreportpath, FileMode.Create);
                    wbDef.Write(sw);
                    sw.Close();

                    // fileName is the bare file name. fileUrl is the virtual path rewritten from
                    // "~/" to "./", for example "./cache/ICQ/" plus the name, and does not depend
                    // on the physical root.
                    var reportname = xlsreportname;
                    var reportpathname = toBase + reportname;
                    reportpathname = reportpathname.Replace("~/", "./");

                    response.fileName = reportname;
                    response.fileUrl = reportpathname;

                    response.success = true;
                    response.message = "";
                }
                catch (Exception ex)
                {
                    // On failure, fileName and fileUrl are left as they were, and only the flag
                    // and message report the error.
                    response.success = false;
                    response.message = ex.Message;
                }
            }
        }

        /// <summary>
        /// Whole groups of 7 pixels become 256 units each, and the remainder is looked up in the
        /// map. For 100 pixels: 100/7 = 14, and 14 × 256 = 3584; 100 % 7 = 2, which adds 73, giving
        /// 3657. A negative width gives a negative remainder, so the map lookup throws and the
        /// export fails.
        /// </summary>
        int pixel2WidthUnits(int pxs)
        {
            int widthUnits = EXCEL_COLUMN_WIDTH_FACTOR * (pxs / UNIT_OFFSET_LENGTH);
            widthUnits += UNIT_OFFSET_MAP[(pxs % UNIT_OFFSET_LENGTH)];
            return widthUnits;
        }

        /// <summary>
        /// The inverse conversion, rounding the leftover units to the nearest pixel. For 3657:
        /// 3657/256 = 14, giving 98 pixels; 3657 % 256 = 73, and 73 / (256/7) ≈ 2.0 rounds to 2,
        /// giving 100.
        /// </summary>
        int widthUnits2Pixel(short widthUnits)
        {
            int pixels = (widthUnits / EXCEL_COLUMN_WIDTH_FACTOR) * UNIT_OFFSET_LENGTH;
            int offsetWidthUnits = widthUnits % EXCEL_COLUMN_WIDTH_FACTOR;
            pixels += (int)Math.Round((float)offsetWidthUnits / ((float)EXCEL_COLUMN_WIDTH_FACTOR / (float)UNIT_OFFSET_LENGTH));
            return pixels;
        }
    }
}
