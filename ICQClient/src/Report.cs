using ICQClient.Domain;
using ICQClient.Domain.Dao;
using BrideRo.Classes;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ICQClient
{
    /// <summary>
    /// Rebuilds the four report tables from one check result; each table is emptied and refilled,
    /// so it holds only the most recent run.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// icqStatus is not read here; the configuration and the result both go to the parser
        /// before any report list is taken.
        /// </summary>
        public static void UpdateReport(ICQResult icqConfig, ICQStatus icqStatus, ICQResult icqResult)
        {
            ICQParser parser = null;
            // One connection is shared by all four table updates and is disposed when the method
            // ends, even if one of them throws.
            using (SQLiteConnection connection = DbCheckAndCreate.GetDBSqlConnection(DBIdentifier.DB_REPORT))
            {
                try
                {
                    try
                    {
                        parser = new ICQParser();
                        // Must run before any Report_Get call, since those lists come from what
                        // this parse produced.
                        parser.ParseErrors(icqConfig, icqResult);
                        List<ICQReport_Generic> list = parser.Report_GetGeneric();
                        // Tables are written in the order generic, files, classes, fields; if a
                        // later step fails, the earlier tables already hold the new rows and the
                        // later ones keep the old rows.
                        UpdateReport(connection, list);
                        List<ICQReport_File> list2 = parser.Report_GetFiles();
                        UpdateReport(connection, list2);
                        List<ICQReport_Class> list3 = parser.Report_GetClasses();
                        UpdateReport(connection, list3);
                        List<ICQReport_ClassField> list4 = parser.Report_GetClassFields();
                        // Orders field rows by feature name, then record id, then field name, then
                        // description, so they are stored grouped by feature and record.
                        list4.Sort(delegate (ICQReport_ClassField objA, ICQReport_ClassField objB)
                        {
                            // Null or empty names are compared as "-" so that missing values still
                            // sort consistently and never reach CompareTo as null.
                            string text = (!string.IsNullOrEmpty(objA.featureName)) ? objA.featureName : "-";
                            string value = (!string.IsNullOrEmpty(objB.featureName)) ? objB.featureName : "-";
                            long num = 0L;
                            long num2 = 0L;
                            int num3 = 0;
                            // Culture-sensitive string comparison, so the order can depend on the
                            // current culture.
                            num3 = text.CompareTo(value);
                            if (num3 == 0)
                            {
                                // Record ids are compared numerically rather than as text: 9 sorts
                                // before 10.
                                num = objA.recordID;
                                num2 = objB.recordID;
                                if (num > num2)
                                {
                                    num3 = 1;
                                }
                                if (num < num2)
                                {
                                    num3 = -1;
                                }
                                // Field name is only consulted when both the feature name and the
                                // record id are equal.
                                if (num3 == 0)
                                {
                                    text = ((!string.IsNullOrEmpty(objA.fieldName)) ? objA.fieldName : "-");
                                    value = ((!string.IsNullOrEmpty(objB.fieldName)) ? objB.fieldName : "-");
                                    num3 = text.CompareTo(value);
                                    if (num3 == 0)
                                    {
                                        text = ((!string.IsNullOrEmpty(objA.description)) ? objA.description : "-");
                                        value = ((!string.IsNullOrEmpty(objB.description)) ? objB.description : "-");
                                        num3 = text.CompareTo(value);
                                    }
                                }
                            }
                            return num3;
                        });
                        UpdateReport(connection, list4);
                    }
                    catch (Exception ex)
                    {
                        // Wraps every failure in one message; only the inner message text is kept,
                        // so the original exception type and stack trace are lost.
                        throw new Exception("Errore preparando il report : " + ex.Message);
                    }
                }
                finally
                {
                    parser = null;
                }
            }
        }

        /// <summary>
        /// Empties the generic table and then inserts one row per entry; an empty list leaves the
        /// table empty.
        /// </summary>
        protected static void UpdateReport(SQLiteConnection connection, List<ICQReport_Generic> icqReports)
        {
            // The DAO works on the caller's connection; its inserts open it, and it never closes it.
            RepGenericDao repGenericDao = new RepGenericDao(connection);
            repGenericDao.DeleteAll();
            foreach (ICQReport_Generic issEND in icqReports)
            {
                RepGeneric entity = new RepGeneric
                {
                    ERRORID = issEND.errorID,
                    FACILITY = issEND.facility,
                    SEVERITY = issEND.severity,
                    FILETYPE = issEND.fileType,
                    ERRORTYPE = issEND.errorType,
                    SOURCEID = issEND.sourceID,
                    OBJECTTYPE = issEND.objectType,
                    OBJECTID = issEND.objectID,
                    OBJECTNUM = issEND.objectNum,
                    DESCRIPTION = issEND.description
                };
                repGenericDao.Insert(entity);
            }
        }

        /// <summary>
        /// Empties the file table and inserts one row per file entry, copying the per-type error
        /// counters field by field.
        /// </summary>
        protected static void UpdateReport(SQLiteConnection connection, List<ICQReport_File> icqReports)
        {
            RepFileDao repFileDao = new RepFileDao(connection);
            repFileDao.DeleteAll();
            foreach (ICQReport_File issEND in icqReports)
            {
                RepFile entity = new RepFile
                {
                    FILEPATH = issEND.filePath,
                    FILENAME = issEND.fileName,
                    FEATUREID = issEND.featureID,
                    FEATURENAME = issEND.featureName,
                    DESCRIPTION = issEND.description,
                    COMPETENZA = issEND.competenza,
                    ERRORSCOUNT = issEND.errorsCount,
                    ERROR_GENERIC = issEND.error_GENERIC,
                    ERROR_CTRL_NOME = issEND.error_CTRL_NOME,
                    ERROR_CTRL_PATH = issEND.error_CTRL_PATH,
                    ERROR_ERR_COD_GRP = issEND.error_ERR_COD_GRP,
                    ERROR_ERR_COD_MAT = issEND.error_ERR_COD_MAT,
                    ERROR_ERR_COD_TEMA = issEND.error_ERR_COD_TEMA,
                    ERROR_ERR_COD_CLASSE = issEND.error_ERR_COD_CLASSE,
                    ERROR_ERR_COD_PRIMIT = issEND.error_ERR_COD_PRIMIT,
                    ERROR_ERR_TIPOLOGIA = issEND.error_ERR_TIPOLOGIA,
                    ERROR_NO_COOR = issEND.error_NO_COOR,
                    ERROR_NO_DATO = issEND.error_NO_DATO,
                    ERROR_NO_METADATO = issEND.error_NO_METADATO
                };
                repFileDao.Insert(entity);
            }
        }

        /// <summary>
        /// Same pattern for classes, which carry the file counters plus the field, domain, XML and
        /// configuration counters.
        /// </summary>
        protected static void UpdateReport(SQLiteConnection connection, List<ICQReport_Class> icqReports)
        {
            RepClassDao repClassDao = new RepClassDao(connection);
            repClassDao.DeleteAll();
            foreach (ICQReport_Class issEND in icqReports)
            {
                RepClass entity = new RepClass
                {
                    FEATUREID = issEND.featureID,
                    FEATURENAME = issEND.featureName,
                    DESCRIPTION = issEND.description,
                    COMPETENZA = issEND.competenza,
                    ERRORSCOUNT = issEND.errorsCount,
                    ERROR_GENERIC = issEND.error_GENERIC,
                    ERROR_CTRL_NOME = issEND.error_CTRL_NOME,
                    ERROR_CTRL_PATH = issEND.error_CTRL_PATH,
                    ERROR_ERR_COD_GRP = issEND.error_ERR_COD_GRP,
                    ERROR_ERR_COD_MAT = issEND.error_ERR_COD_MAT,
                    ERROR_ERR_COD_TEMA = issEND.error_ERR_COD_TEMA,
                    ERROR_ERR_COD_CLASSE = issEND.error_ERR_COD_CLASSE,
                    ERROR_ERR_COD_PRIMIT = issEND.error_ERR_COD_PRIMIT,
                    ERROR_ERR_TIPOLOGIA = issEND.error_ERR_TIPOLOGIA,
                    ERROR_NO_COOR = issEND.error_NO_COOR,
                    ERROR_NO_DATO = issEND.error_NO_DATO,
                    ERROR_NO_METADATO = issEND.error_NO_METADATO,
                    ERROR_ERR_VALPRED = issEND.error_ERR_VALPRED,
                    ERROR_ERR_DOM = issEND.error_ERR_DOM,
                    ERROR_NO_FIELD = issEND.error_NO_FIELD,
                    ERROR_RR_POSIZIONE = issEND.error_RR_POSIZIONE,
                    ERROR_NULL_VALDOM = issEND.error_NULL_VALDOM,
                    ERROR_XML_ERR_00 = issEND.error_XML_ERR_00,
                    ERROR_XML_ERR_01 = issEND.error_XML_ERR_01,
                    ERROR_XML_ERR_02 = issEND.error_XML_ERR_02,
                    ERROR_XML_ERR_03 = issEND.error_XML_ERR_03,
                    ERROR_XML_ERR_04 = issEND.error_XML_ERR_04,
                    ERROR_XML_ERR_05 = issEND.error_XML_ERR_05,
                    ERROR_XML_ERR_06 = issEND.error_XML_ERR_06,
                    ERROR_XML_ERR_07 = issEND.error_XML_ERR_07,
                    ERROR_XML_ERR_08 = issEND.error_XML_ERR_08,
                    ERROR_XML_ERR_09 = issEND.error_XML_ERR_09,
                    ERROR_CONFIGURATION = issEND.error_CONFIGURATION
                };
                repClassDao.Insert(entity);
            }
        }

        /// <summary>
        /// Field rows are inserted in the order of the list they get, so the sort done by the
        /// caller decides the insert order.
        /// </summary>
        protected static void UpdateReport(SQLiteConnection connection, List<ICQReport_ClassField> icqReports)
        {
            RepClassFieldDao repClassFieldDao = new RepClassFieldDao(connection);
            repClassFieldDao.DeleteAll();
            foreach (ICQReport_ClassField issEND in icqReports)
            {
                RepClassField entity = new RepClassField
                {
                    FEATUREID = issEND.featureID,
                    FEATURENAME = issEND.featureName,
                    RECORDID = issEND.recordID,
                    FIELDNAME = issEND.fieldName,
                    DESCRIPTION = issEND.description,
                    COMPETENZA = issEND.competenza,
                    ERRORSCOUNT = issEND.errorsCount,
                    ERROR_GENERIC = issEND.error_GENERIC,
                    ERROR_ERR_VALPRED = issEND.error_ERR_VALPRED,
                    ERROR_ERR_DOM = issEND.error_ERR_DOM,
                    ERROR_NO_FIELD = issEND.error_NO_FIELD,
                    ERROR_RR_POSIZIONE = issEND.error_RR_POSIZIONE,
                    ERROR_NULL_VALDOM = issEND.error_NULL_VALDOM
                };
                repClassFieldDao.Insert(entity);
            }
        }
    }
}
