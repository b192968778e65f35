/*
 * Handles one POST endpoint that reads a "task" string from the dynamic request body and runs one
 * administrative operation on PAT configurations. The operations link and unlink Comune records to
 * a PAT through ComuneDao and ComunePATDao on one shared connection, save the wrapper
 * configuration, toggle the active PAT, write a license file, import or export certification, or
 * apply a default configuration override. Each operation branch keeps a local success flag and
 * message, and on success replaces the message with a fixed confirmation text. After the switch,
 * the flag and message are copied into a QueryRows and returned. Import and override temporarily
 * switch the active PAT through Program and restore the previous one in a finally block.
 */
using ICQClient.Domain.Dao;
using BrideRo;
using BrideRo.Classes;
using System;
using System.IO;
using System.Web.Http;

namespace ICQClient.Controllers
{
    public class PatActionsController : ApiController
    {
        // POST: api/PatActions
        public QueryRows Post([FromBody]dynamic data)
        {
            // Only the success and message fields of the result are filled; no rows are added
            // anywhere in this method.
            QueryRows result = new QueryRows();
            // Every case, default included, assigns both message and success, so both are
            // definitely assigned when they are copied into the result after the switch.
            string message;
            bool success;
            // A missing task becomes an empty string, which matches no case and falls to the
            // default branch.
            string cmd = data.task ?? "";
            switch (cmd)
            {
                // Clears the Comune's own IDPAT, then inserts a ComunePAT row for the requested
                // pair unless that pair already has one.
                case "ASSOCIAPATCOMUNE":
                    {
                        message = "";
                        success = true;
                        //
                        using (var conn = DbCheckAndCreate.GetMainSqlConnection())
                        {
                            // Both DAOs share the one connection, which the using block disposes
                            // when the branch ends.
                            ComunePATDao comunePATDao = new ComunePATDao(conn);
                            ComuneDao comuneDao = new ComuneDao(conn);
                            //
                            var idPAT = data.idPAT;
                            // A missing idPAT becomes 0. The dynamic value is converted to long at
                            // runtime.
                            long idPAT_local = idPAT != null ? idPAT : 0;
                            var idComune = data.idComune;
                            // Unlike idPAT, idComune has no null fallback before the runtime
                            // conversion to long.
                            long idComune_local = idComune;
                            //
                            var comune = comuneDao.GetByID(idComune_local);
                            // If the Comune does not exist, nothing is written and only the
                            // not-found message is returned.
                            if (comune != null)
                            {
                                // scollego il comune da ogni PAT
                                comune.IDPAT = 0;
                                // Update returns the affected row count, so 0 means nothing was
                                // saved. The branch carries on after a failure, and a later check
                                // can overwrite this message.
                                if (comuneDao.Update(comune) == 0)
                                {
                                    // Dati salvati restituisce 1 !!!
                                    message = "Errore salvando le modifiche !";
                                    success = false;
                                }
                                // Controllo se già associato al PAT corrente
                                string where = "IDPAT = " + idPAT_local.ToString() + " AND IDCOMUNE = " + idComune_local.ToString();
                                // With idPAT 3 and idComune 15 the filter is "IDPAT = 3 AND
                                // IDCOMUNE = 15".
                                var list = comunePATDao.GetByWhere(where);
                                // When the pair already exists, no row is inserted. The IDPAT
                                // reset done above stays in place even though the result reports
                                // failure.
                                if (list.Count > 0)
                                {
                                    // già associato
                                    message = "Comune già associato !";
                                    success = false;
                                }
                                else
                                {
                                    // associo il comune a questo PAT
                                    var obj = new Domain.ComunePAT()
                                    {
                                        IDCOMUNE = idComune_local,
                                        IDPAT = idPAT_local
                                    };
                                    // As with Update, an Insert result of 0 is treated as a failed
                                    // save.
                                    if (comunePATDao.Insert(obj) == 0)
                                    {
                                        // Dati salvati restituisce 1 !!!
                                        message = "Errore salvando le modifiche !";
                                        success = false;
                                    }
                                }
                            }
                            else
                            {
                                // Reached only when GetByID returned null.
                                message = "Comune non trovato !";
                                success = false;
                            }
                        }
                        //
                        if (success)
                        {
                            // The confirmation text replaces the empty message only when every
                            // step kept success true.
                            message = "Operazione eseguita con successo !";
                        }
                        break;
                    }

                // Repeats the lookup and IDPAT reset of the association branch, then deletes every
                // ComunePAT row matching the pair.
                case "DISASSOCIAPATCOMUNE":
                    {
                        message = "";
                        success = true;
                        //
                        using (var conn = DbCheckAndCreate.GetMainSqlConnection())
                        {
                            ComunePATDao comunePATDao = new ComunePATDao(conn);
                            ComuneDao comuneDao = new ComuneDao(conn);
                            //
                            var idPAT = data.idPAT;
                            // Same defaulting as in the association branch: a missing idPAT
                            // becomes 0.
                            long idPAT_local = idPAT != null ? idPAT : 0;
                            var idComune = data.idComune;
                            long idComune_local = idComune;
                            //
                            var comune = comuneDao.GetByID(idComune_local);
                            if (comune != null)
                            {
                                // scollego il comune da ogni PAT
                                comune.IDPAT = 0;
                                // A failed update sets the error but does not stop the deletion
                                // steps that follow.
                                if (comuneDao.Update(comune) == 0)
                                {
                                    // Dati salvati restituisce 1 !!!
                                    message = "Errore salvando le modifiche !";
                                    success = false;
                                }
                                // Controllo se già associato al PAT corrente
                                string where = "IDPAT = " + idPAT_local.ToString() + " AND IDCOMUNE = " + idComune_local.ToString();
                                var list = comunePATDao.GetByWhere(where);
                                // If no link row exists, the result is an error, but the Comune's
                                // IDPAT has already been set to 0 above.
                                if (list.Count == 0)
                                {
                                    // non associato
                                    message = "Comune non associato !";
                                    success = false;
                                }
                                else
                                {
                                    // Delete results are not checked, so a failed delete does not
                                    // change success.
                                    foreach (var obj in list)
                                    {
                                        // scollego il comune da questo PAT
                                        comunePATDao.Delete(obj);
                                    }
                                }
                            }
                            else
                            {
                                // No lookup of ComunePAT rows happens when the Comune is missing.
                                message = "Comune non trovato !";
                                success = false;
                            }
                        }
                        //
                        if (success)
                        {
                            message = "Operazione eseguita con successo !";
                        }
                        break;
                    }

                // For a single PAT, clears IDPAT on every Comune that points to it and deletes all
                // of that PAT's ComunePAT rows.
                case "DISASSOCIAPATCOMUNI":
                    {
                        message = "";
                        success = true;
                        //
                        using (var conn = DbCheckAndCreate.GetMainSqlConnection())
                        {
                            ComunePATDao comunePATDao = new ComunePATDao(conn);
                            ComuneDao comuneDao = new ComuneDao(conn);
                            //
                            var idPAT = data.idPAT;
                            // A missing or zero idPAT skips all work, yet success stays true and
                            // the confirmation message is returned.
                            long idPAT_local = idPAT != null ? idPAT : 0;
                            //
                            if (idPAT_local > 0)
                            {
                                // The same filter is used on both tables because both are queried
                                // by an IDPAT column; idPAT 7 gives "IDPAT = 7".
                                string where = "IDPAT = " + idPAT_local.ToString();
                                var comuni = comuneDao.GetByWhere(where);
                                var comuniPAT = comunePATDao.GetByWhere(where);
                                // Counts only Update calls that returned 0. Deletes below are not
                                // counted.
                                var failedUpdates = 0L;
                                // scollego i comuni di questo pat
                                foreach (var obj in comuni)
                                {
                                    obj.IDPAT = 0;
                                    // Each failing Comune update adds one to the counter, and the
                                    // loop continues with the rest.
                                    if (comuneDao.Update(obj) == 0)
                                    {
                                        failedUpdates += 1;
                                    }
                                }
                                // scollego i comuni da questo PAT
                                foreach (var obj in comuniPAT)
                                {
                                    // Runs whether or not the Comune updates failed.
                                    comunePATDao.Delete(obj);
                                }
                                //
                                if (failedUpdates != 0)
                                {
                                    // One message covers any number of failed updates, from 1
                                    // upward.
                                    message = "Errore apportando le modifiche !";
                                    success = false;
                                }
                            }
                        }
                        //
                        if (success)
                        {
                            message = "Operazione eseguita con successo !";
                        }
                        break;
                    }

                // Needs a wrapper that Program already holds. A null wrapper is turned into an
                // exception and reported through the catch.
                case "SAVECONFIG":
                    {
                        ICQWrapper wrapper = null;
                        ICQResult icqResult = null;
                        message = "";
                        success = true;
                        //
                        try
                        {
                            // ICQ_GetWrapper only fetches a wrapper. Unlike the license branch, it
                            // does not call ICQ_InitWrapper.
                            wrapper = Program.ICQ_GetWrapper();
                            if (wrapper == null)
                            {
                                throw new Exception("Configurazione non inizializzata");
                            }
                            //
                            wrapper.SaveConfig(ref icqResult);
                            // icqResult goes in as null and is read straight after the call, so
                            // SaveConfig must assign it. If it stays null, the
                            // NullReferenceException is caught as a failure.
                            success = icqResult.success;
                            if (!success)
                            {
                                // On failure the wrapper's own message is passed through
                                // unchanged.
                                message = icqResult.message;
                            }
                        }
                        catch (Exception ex)
                        {
                            message = ex.Message;
                            success = false;
                        }
                        //
                        if (success)
                        {
                            message = "Operazione eseguita con successo !";
                        }
                        break;

                    }

                // Works as a toggle. With PAT 2 active, a request for 2 sets the active config to
                // 0. A request for 5 activates 5 and then runs the status check.
                case "IMPOSTAATTIVO":
                    {
                        message = "";
                        success = true;
                        //
                        var idPAT = data.idPAT;
                        // Here idPAT is converted to int, while the Comune branches convert it to
                        // long.
                        int idPAT_local = idPAT != null ? idPAT : 0;
                        int oldEnabledPAT = Program.PAT_GetActiveConfig();
                        try
                        {
                            if (oldEnabledPAT != idPAT_local)
                            {
                                // The status check runs only after a new PAT has been made active,
                                // not when deactivating.
                                Program.PAT_SetActiveConfig(idPAT_local);
                                Program.PAT_CheckActiveConfigStatus();
                            }
                            else
                            {
                                Program.PAT_SetActiveConfig(0);
                            }
                        }
                        catch (Exception ex)
                        {
                            // On any exception the active config is reset to 0, not back to the
                            // value read before the try.
                            Program.PAT_SetActiveConfig(0);
                            message = ex.Message;
                            success = false;
                        }
                        //
                        if (success)
                        {
                            message = "Operazione eseguita con successo !";
                        }
                        break;
                    }

                // Creates a wrapper, applies expiration, node and config settings through Program,
                // then asks the wrapper to save the license file.
                case "GENERATELICENSE":
                    {
                        ICQWrapper wrapper = null;
                        //
                        message = "";
                        success = true;
                        //
                        var idPAT = data.idPAT;
                        int idPAT_local = idPAT != null ? idPAT : 0;
                        var licenseNode = data.licenseNode;
                        // The node, expiration and path values are converted from dynamic to
                        // string with no fallback for missing fields.
                        string licenseNode_local = licenseNode;
                        var licenseExp = data.licenseExp;
                        string licenseExp_local = licenseExp;
                        var licensePath = data.licensePath;
                        string licensePath_local = licensePath;
                        //
                        DateTime? exp = null;
                        try
                        {
                            // Path.GetExtension returns null for a null path, so a missing path
                            // also takes the branch below and becomes ".xml".
                            string ext = Path.GetExtension(licensePath_local);
                            if (String.IsNullOrEmpty(ext))
                            {
                                // "C:\lic\site" becomes "C:\lic\site.xml", while "site.lic" is
                                // kept as it is.
                                licensePath_local += ".xml";
                            }
                            // An expiration string that is missing or does not parse leaves exp
                            // null, and that null is passed on to PAT_SetExpiration.
                            if (DateTime.TryParse(licenseExp_local, out DateTime tmp))
                            {
                                exp = tmp;
                            }
                            //
                            wrapper = Program.ICQ_InitWrapper();
                            Program.PAT_SetExpiration(exp);
                            Program.PAT_EnableNode(licenseNode_local);
                            Program.PAT_EnableConfig(idPAT_local, "");
                            // Any return value other than 0 from SaveLicense is treated as failure
                            // and raised so the catch builds the message.
                            if (wrapper.SaveLicense(licensePath_local) != 0)
                            {
                                throw new Exception("Impossibile salvare il file di licenza !");
                            }
                            //
                            message = "";
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            message = ex.Message;
                            // The hint contains HTML line breaks and is added to every exception
                            // message in this branch.
                            message += "<br><br>Verificare correttezza del percorso specificato !";
                            success = false;
                        }
                        //
                        if (success)
                        {
                            message = "Operazione eseguita con successo !";
                        }
                        break;
                    }

                // Imports certification files, temporarily making the requested PAT active when a
                // positive idPAT is given.
                case "IMPORTCERTIFICATION":
                    {
                        message = "";
                        success = true;
                        //
                        var idPAT = data.idPAT;
                        // A missing idPAT becomes -1, which fails the positive check below, so the
                        // active PAT is left untouched.
                        int idPAT_local = idPAT != null ? idPAT : -1;
                        var certificatePath = data.pat_path;
                        string certificatePath_local = certificatePath ?? "";
                        //
                        int? oldEnabledPAT = null;
                        try
                        {
                            if (idPAT_local > 0)
                            {
                                // The previous value is read before switching, so the finally
                                // block knows what to restore.
                                oldEnabledPAT = Program.PAT_GetActiveConfig();
                                Program.PAT_SetActiveConfig(idPAT_local);
                            }
                            if (String.IsNullOrEmpty(certificatePath_local))
                            {
                                // An empty or missing path falls back to Program's default PAT
                                // root.
                                certificatePath_local = Program.PAT_GetDefaultPATRoot();
                            }
                            Program.PAT_Certification_Import(certificatePath_local);
                            //
                            message = "";
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            message = ex.Message;
                            message += "<br><br>Verificare correttezza del percorso specificato e presenza dei file di certificazione !";
                            success = false;
                        }
                        finally
                        {
                            // The restore runs after both success and exception, but only when a
                            // switch was made. If PAT_GetActiveConfig itself threw, nothing is
                            // restored.
                            if (oldEnabledPAT != null)
                            {
                                Program.PAT_SetActiveConfig((int)oldEnabledPAT);
                            }
                        }
                        //
                        if (success)
                        {
                            message = "Operazione eseguita con successo !";
                        }
                        break;
                    }

                // Exports certification to the given path. Unlike import, there is no default path
                // and no PAT switch.
                case "EXPORTCERTIFICATION":
                    {
                        message = "";
                        success = true;
                        //
                        var certificatePath = data.pat_path;
                        // A missing pat_path is passed on as null.
                        string certificatePath_local = certificatePath;
                        //
                        try
                        {
                            Program.PAT_Certification_Export(certificatePath_local);
                            //
                            message = "";
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            message = ex.Message;
                            success = false;
                        }
                        //
                        if (success)
                        {
                            message = "Operazione eseguita con successo !";
                        }
                        break;
                    }

                // Applies the default configuration override, using the same temporary PAT switch
                // and restore as the import branch.
                case "DEFAULTCONFIGOVR":
                    {
                        message = "";
                        success = true;
                        //
                        var idPAT = data.idPAT;
                        // -1 for a missing idPAT means the override applies to whichever PAT is
                        // already active.
                        int idPAT_local = idPAT != null ? idPAT : -1;
                        //
                        int? oldEnabledPAT = null;
                        try
                        {
                            if (idPAT_local > 0)
                            {
                                oldEnabledPAT = Program.PAT_GetActiveConfig();
                                Program.PAT_SetActiveConfig(idPAT_local);
                            }
                            Program.PAT_DefaultConfigOverride();
                            message = "";
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            message = ex.Message;
                            success = false;
                        }
                        finally
                        {
                            if (oldEnabledPAT != null)
                            {
                                // Puts back the PAT that was active before this request, whether
                                // or not the override threw.
                                Program.PAT_SetActiveConfig((int)oldEnabledPAT);
                            }
                        }
                        //
                        if (success)
                        {
                            message = "Operazione eseguita con successo !";
                        }
                        break;
                    }

                // Any unrecognised task, including an empty one, returns failure without touching
                // the database or Program.
                default:
                    {
                        message = "Funzione non implementata !!";
                        success = false;
                        break;
                    }
            }
            //
            result.success = success;
            result.message = message;
            //
            return result;
        }

    }
}
