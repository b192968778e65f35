/*
 * Rebuilds four report tables in the report database from one check run. An ICQParser first parses
 * the errors from the config and result objects. It then yields generic, file, class and
 * class-field lists, and each list goes to an UpdateReport overload that empties its table and
 * inserts one row per item. The class-field list is sorted before it is written. Any failure is
 * rethrown as a plain Exception with a prefixed message. Tables are rewritten one after another,
 * so a failure partway leaves the earlier tables already replaced.
 */
using ICQClient.Domain;
using ICQClient.Domain.Dao;
using BrideRo.Classes;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ICQClient
{
    public class Report
    {
        /// <summary>
        /// Only icqConfig and icqResult reach the parser.
        /// </summary>
        public static void UpdateReport(ICQResult icqConfig, ICQStatus icqStatus, ICQResult icqResult)
        {
            ICQParser parser = null;
            // One connection is shared by all four table rewrites and is disposed when the using
            // block ends, even if an exception is thrown.
            using (SQLiteConnection connection = DbCheckAndCreate.GetDBSqlConnection(DBIdentifier.DB_REPORT))
            {
                try
                {
                    try
                    {
                        parser = new ICQParser();
                        // ParseErrors must run before the Report_Get calls, which read what it
                        // produced.
                        parser.ParseErrors(icqConfig, icqResult);
                        List<ICQReport_Generic> reportGeneric = parser.Report_GetGeneric();
                        UpdateReport(connection, reportGeneric);
                        List<ICQReport_File> reportFiles = parser.Report_GetFiles();
                        UpdateReport(connection, reportFiles);
                        List<ICQReport_Class> reportClasses = parser.Report_GetClasses();
                        UpdateReport(connection, reportClasses);
                        List<ICQReport_ClassField> reportClassFields = parser.Report_GetClassFields();
                        // Orders class-field rows by feature name, then record id, then field
                        // name, then description. Null or empty text compares as "-", so null and
                        // empty values tie. For example, ("Road", 12) against ("Road", 5) ties on
                        // name, then 12 > 5 gives 1, so record 5 is inserted first.
                        reportClassFields.Sort(delegate (ICQReport_ClassField objA, ICQReport_ClassField objB)
                        {
                            string nameA = (!string.IsNullOrEmpty(objA.featureName)) ? objA.featureName : "-";
                            string nameB = (!string.IsNullOrEmpty(objB.featureName)) ? objB.featureName : "-";
                            long recordA = 0L;
                            long recordB = 0L;
                            int ret = 0;
                            // String.CompareTo uses the current culture, so the order of names can
                            // change with the machine's culture settings.
                            ret = nameA.CompareTo(nameB);
                            if (ret == 0)
                            {
                                recordA = objA.recordID;
                                recordB = objB.recordID;
                                // Comparing the longs, rather than subtracting them, keeps the
                                // result at -1, 0 or 1 without narrowing a long difference to int.
                                if (recordA > recordB)
                                {
                                    ret = 1;
                                }
                                if (recordA < recordB)
                                {
                                    ret = -1;
                                }
                                if (ret == 0)
                                {
                                    nameA = ((!string.IsNullOrEmpty(objA.fieldName)) ? objA.fieldName : "-");
                                    nameB = ((!string.IsNullOrEmpty(objB.fieldName)) ? objB.fieldName : "-");
                                    ret = nameA.CompareTo(nameB);
                                    if (ret == 0)
                                    {
                                        // Description is the last tiebreak. Rows equal on all four
                                        // keys return 0, and List.Sort is not stable, so their
                                        // relative order is not fixed.
                                        nameA = ((!string.IsNullOrEmpty(objA.description)) ? objA.description : "-");
                                        nameB = ((!string.IsNullOrEmpty(objB.description)) ? objB.description : "-");
                                        ret = nameA.CompareTo(nameB);
                                    }
                                }
                            }
                            return ret;
                        });
                        UpdateReport(connection, reportClassFields);
                    }
                    catch (Exception ex)
                    {
                        // The caller sees only the prefixed message; the original exception is not
                        // attached as InnerException.
                        throw new Exception("Errore preparando il report : " + ex.Message);
                    }
                }
                finally
                {
                    // Runs whether parsing and writing succeeded or threw.
                    parser = null;
                }
            }
        }

        /// <summary>
        /// Deletes every existing row before inserting, so the table ends up holding exactly this
        /// run's items. An empty list leaves the table empty.
        /// </summary>
        protected static void UpdateReport(SQLiteConnection connection, List<ICQReport_Generic> icqReports)
        {
            // The DAO works on the caller's connection; its inserts open it, and it never closes it.
            RepGenericDao repGenericDao = new RepGenericDao(connection);
            repGenericDao.DeleteAll();
            foreach (ICQReport_Generic icqReport in icqReports)
            {
                RepGeneric entity = new RepGeneric
                {
                    ERRORID = icqReport.errorID,
                    FACILITY = icqReport.facility,
                    SEVERITY = icqReport.severity,
                    FILETYPE = icqReport.fileType,
                    ERRORTYPE = icqReport.errorType,
                    SOURCEID = icqReport.sourceID,
                    OBJECTTYPE = icqReport.objectType,
                    OBJECTID = icqReport.objectID,
                    OBJECTNUM = icqReport.objectNum,
                    DESCRIPTION = icqReport.description
                };
                // Rows are inserted one at a time, in list order.
                repGenericDao.Insert(entity);
            }
        }

        /// <summary>
        /// File rows carry the file path and name on top of the feature fields and the per-category
        /// error fields.
        /// </summary>
        protected static void UpdateReport(SQLiteConnection connection, List<ICQReport_File> icqReports)
        {
            RepFileDao repFileDao = new RepFileDao(connection);
            // Emptied first, for the same reason as the generic table.
            repFileDao.DeleteAll();
            foreach (ICQReport_File icqReport in icqReports)
            {
                RepFile entity = new RepFile
                {
                    FILEPATH = icqReport.filePath,
                    FILENAME = icqReport.fileName,
                    FEATUREID = icqReport.featureID,
                    FEATURENAME = icqReport.featureName,
                    DESCRIPTION = icqReport.description,
                    COMPETENZA = icqReport.competenza,
                    ERRORSCOUNT = icqReport.errorsCount,
                    ERROR_GENERIC = icqReport.error_GENERIC,
                    ERROR_CTRL_NOME = icqReport.error_CTRL_NOME,
                    ERROR_CTRL_PATH = icqReport.error_CTRL_PATH,
                    ERROR_ERR_COD_GRP = icqReport.error_ERR_COD_GRP,
                    ERROR_ERR_COD_MAT = icqReport.error_ERR_COD_MAT,
                    ERROR_ERR_COD_TEMA = icqReport.error_ERR_COD_TEMA,
                    ERROR_ERR_COD_CLASSE = icqReport.error_ERR_COD_CLASSE,
                    ERROR_ERR_COD_PRIMIT = icqReport.error_ERR_COD_PRIMIT,
                    ERROR_ERR_TIPOLOGIA = icqReport.error_ERR_TIPOLOGIA,
                    ERROR_NO_COOR = icqReport.error_NO_COOR,
                    ERROR_NO_DATO = icqReport.error_NO_DATO,
                    ERROR_NO_METADATO = icqReport.error_NO_METADATO
                };
                repFileDao.Insert(entity);
            }
        }

        /// <summary>
        /// Class rows have no file path; beyond the file-row categories they add the value, domain,
        /// field, position, XML and configuration error fields.
        /// </summary>
        protected static void UpdateReport(SQLiteConnection connection, List<ICQReport_Class> icqReports)
        {
            RepClassDao repClassDao = new RepClassDao(connection);
            repClassDao.DeleteAll();
            foreach (ICQReport_Class icqReport in icqReports)
            {
                RepClass entity = new RepClass
                {
                    FEATUREID = icqReport.featureID,
                    FEATURENAME = icqReport.featureName,
                    DESCRIPTION = icqReport.description,
                    COMPETENZA = icqReport.competenza,
                    ERRORSCOUNT = icqReport.errorsCount,
                    ERROR_GENERIC = icqReport.error_GENERIC,
                    ERROR_CTRL_NOME = icqReport.error_CTRL_NOME,
                    ERROR_CTRL_PATH = icqReport.error_CTRL_PATH,
                    ERROR_ERR_COD_GRP = icqReport.error_ERR_COD_GRP,
                    ERROR_ERR_COD_MAT = icqReport.error_ERR_COD_MAT,
                    ERROR_ERR_COD_TEMA = icqReport.error_ERR_COD_TEMA,
                    ERROR_ERR_COD_CLASSE = icqReport.error_ERR_COD_CLASSE,
                    ERROR_ERR_COD_PRIMIT = icqReport.error_ERR_COD_PRIMIT,
                    ERROR_ERR_TIPOLOGIA = icqReport.error_ERR_TIPOLOGIA,
                    ERROR_NO_COOR = icqReport.error_NO_COOR,
                    ERROR_NO_DATO = icqReport.error_NO_DATO,
                    ERROR_NO_METADATO = icqReport.error_NO_METADATO,
                    ERROR_ERR_VALPRED = icqReport.error_ERR_VALPRED,
                    ERROR_ERR_DOM = icqReport.error_ERR_DOM,
                    ERROR_NO_FIELD = icqReport.error_NO_FIELD,
                    ERROR_RR_POSIZIONE = icqReport.error_RR_POSIZIONE,
                    ERROR_NULL_VALDOM = icqReport.error_NULL_VALDOM,
                    ERROR_XML_ERR_00 = icqReport.error_XML_ERR_00,
                    ERROR_XML_ERR_01 = icqReport.error_XML_ERR_01,
                    ERROR_XML_ERR_02 = icqReport.error_XML_ERR_02,
                    ERROR_XML_ERR_03 = icqReport.error_XML_ERR_03,
                    ERROR_XML_ERR_04 = icqReport.error_XML_ERR_04,
                    ERROR_XML_ERR_05 = icqReport.error_XML_ERR_05,
                    ERROR_XML_ERR_06 = icqReport.error_XML_ERR_06,
                    ERROR_XML_ERR_07 = icqReport.error_XML_ERR_07,
                    ERROR_XML_ERR_08 = icqReport.error_XML_ERR_08,
                    ERROR_XML_ERR_09 = icqReport.error_XML_ERR_09,
                    ERROR_CONFIGURATION = icqReport.error_CONFIGURATION
                };
                repClassDao.Insert(entity);
            }
        }

        /// <summary>
        /// The list arrives already sorted by the comparator above, so rows are inserted in that
        /// order.
        /// </summary>
        protected static void UpdateReport(SQLiteConnection connection, List<ICQReport_ClassField> icqReports)
        {
            RepClassFieldDao repClassFieldDao = new RepClassFieldDao(connection);
            // Emptied first, so repeated runs never pile up duplicate class-field rows.
            repClassFieldDao.DeleteAll();
            foreach (ICQReport_ClassField icqReport in icqReports)
            {
                RepClassField entity = new RepClassField
                {
                    FEATUREID = icqReport.featureID,
                    FEATURENAME = icqReport.featureName,
                    RECORDID = icqReport.recordID,
                    FIELDNAME = icqReport.fieldName,
                    DESCRIPTION = icqReport.description,
                    COMPETENZA = icqReport.competenza,
                    ERRORSCOUNT = icqReport.errorsCount,
                    ERROR_GENERIC = icqReport.error_GENERIC,
                    ERROR_ERR_VALPRED = icqReport.error_ERR_VALPRED,
                    ERROR_ERR_DOM = icqReport.error_ERR_DOM,
                    ERROR_NO_FIELD = icqReport.error_NO_FIELD,
                    ERROR_RR_POSIZIONE = icqReport.error_RR_POSIZIONE,
                    ERROR_NULL_VALDOM = icqReport.error_NULL_VALDOM
                };
                repClassFieldDao.Insert(entity);
            }
        }
    }
}
