/*
 * Serves as the data layer for dispute awards and for the commissioners, case management officers
 * and perusers linked to them, with every query and save going through one JallaNoContext. The
 * status lists filter on the number stored in DispAStatusId, using the nested enum, and most award
 * lists are kept in a shared field before they are returned. GetAllSentSigniflowItems is the one
 * method that calls an outside service: it posts each pending award's document id, saves the reply
 * through UpdateSignFlowStatus and, on a "Completed" reply, moves the award on with
 * UpdateDisputeAwardStatus. Updates either load the row and copy chosen fields onto it, or apply
 * SetValues with an anonymous object, and then save.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JallaNo.Data.DatabaseContext;
using JallaNo.Data.FormModels;
using JallaNo.Data.GeneratedModels;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace JallaNo.Data.Services
{
    /// <summary>
    /// Reads and updates dispute awards and keeps the commissioner, case officer and peruser
    /// registers, all through a single JallaNoContext. Every write method returns false on any
    /// exception and discards the exception.
    /// </summary>
    public class DisputeAwardService
    {
        /// <summary>
        /// Award workflow states, stored as a short in DisputeAward.DispAStatusId. The numbers are
        /// written out, start at 1 and are cast straight to short in the queries, so changing a
        /// value breaks the match with rows already saved. For example, TobeDistributedToCMO is
        /// saved as 5.
        /// </summary>
        public enum DisputeAwardStatus
        {
            NotAssigned =1,
            NotDelivered =2,
            SigniFlowError =3,
            InProcess =4,
            TobeDistributedToCMO =5,
            Archived = 6,
            AssignedToPeruser =7
        }
        /// <summary>
        /// Overwritten by each award list query in this class and then returned, so a caller gets
        /// the same list object that a later query on this service replaces.
        /// </summary>
        private List<DisputeAward> _disputeAwards;
        private readonly JallaNoContext _context;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// The configuration is read only when the signing service is polled, to get its base
        /// address.
        /// </summary>
        public DisputeAwardService(JallaNoContext context, IConfiguration Configuration)
        {
            _context = context;
            _configuration = Configuration;
        }

        /// <summary>
        /// Runs the query synchronously with ToList and wraps the finished list in a completed
        /// task, so the database work happens before the method returns. Soft-deleted awards are
        /// included because no DispAIsDeleted filter is applied.
        /// </summary>
        public Task<List<DisputeAward>> GetAllDisputeAwards()
        {
            _disputeAwards = _context.DisputeAward.ToList();
            return Task.FromResult(_disputeAwards);
        }



        public Task<List<DisputeAward>> GetAllUnAssignedDisputeAwards()
        {
            // Matches status 1 (NotAssigned), the status CreateDisputeAward gives every new award
            // and DeleteDisputeAward puts back.
            _disputeAwards = _context.DisputeAward.Where(x => x.DispAStatusId == (short)DisputeAwardStatus.NotAssigned).ToList();
            
            return Task.FromResult(_disputeAwards);
        }


        public Task<List<DisputeAward>> GetAllNonDeliveredDisputeAwards()
        {
            // Matches status 2, NotDelivered. Returns an empty list, not null, when no award has
            // it.
            _disputeAwards = _context.DisputeAward.Where(x => x.DispAStatusId == (short)DisputeAwardStatus.NotDelivered).ToList();
            return Task.FromResult(_disputeAwards);
        }


        public Task<List<DisputeAward>> GetAllSigniflowErrDisputeAwards()
        {
            // Matches status 3 (SigniFlowError). This is the numeric workflow status, separate
            // from the SignFlowStatus text that GetAllRejectedSigniflowItems reads.
            _disputeAwards = _context.DisputeAward.Where(x => x.DispAStatusId == (short)DisputeAwardStatus.SigniFlowError).ToList();
            return Task.FromResult(_disputeAwards);
        }
        public Task<List<DisputeAward>> GetAllInProcessDisputeAwards()
        {
            // Matches status 4, InProcess.
            _disputeAwards = _context.DisputeAward.Where(x => x.DispAStatusId == (short)DisputeAwardStatus.InProcess).ToList();
            return Task.FromResult(_disputeAwards);
        }


        public Task<List<DisputeAward>> GetAllDisputeAwardsDistributedToCMO()
        {
            // Matches status 5 (TobeDistributedToCMO), the status that GetAllSentSigniflowItems
            // sets once the signing service replies "Completed".
            _disputeAwards = _context.DisputeAward.Where(x => x.DispAStatusId == (short)DisputeAwardStatus.TobeDistributedToCMO).ToList();
            return Task.FromResult(_disputeAwards);
        }

        public Task<List<DisputeAward>> GetAllArchivedDisputeAwards()
        {
            // Matches status 6, Archived.
            _disputeAwards = _context.DisputeAward.Where(x => x.DispAStatusId == (short)DisputeAwardStatus.Archived).ToList();
            return Task.FromResult(_disputeAwards);
        }

        public async Task<List<DisputeAward>> GetAllRejectedSigniflowItems()
        {
            // The match is exact and case-sensitive, against the raw reply text that
            // UpdateSignFlowStatus saved from the signing service.
            _disputeAwards = _context.DisputeAward.Where(x => x.SignFlowStatus == "Rejected").ToList();
            return _disputeAwards;
        }

        public async Task<List<DisputeAward>> GetAllSentSigniflowItems()
        {
            // Only awards that have been sent for signing and not yet signed, meaning they have
            // both a stored status other than "Completed" and a document id, are polled. Null and
            // empty string are both excluded.
            _disputeAwards = _context.DisputeAward.Where(x => x.SignFlowStatus != null
               && x.SignFlowStatus != "" && x.SignFlowStatus != "Completed" && x.DocFieldId != "" && x.DocFieldId != null).ToList();

            using (var client = new HttpClient())
            {
                // The endpoint comes from the "BaseSigniflowEndPoint" setting. Under normal Uri
                // rules, the relative path "GetSignFlowDocStatus" replaces the last segment of
                // this base unless the base ends with a slash.
                client.BaseAddress = new System.Uri(_configuration.GetSection("BaseSigniflowEndPoint").Value);
                // Awards are polled one at a time, each with its own request and its own save. A
                // network exception from PostAsync is not caught here, so it ends the loop and
                // reaches the caller, while awards handled before it keep their saved updates.
                foreach (var SigniflowItem in _disputeAwards)
                {
                    // The service takes the document id as the form field "docIDfield", sent as a
                    // URL-encoded form body.
                    var values = new Dictionary<string, string>
                        {
                           { "docIDfield", SigniflowItem.DocFieldId}
                        };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("GetSignFlowDocStatus", content);
                    // An error reply leaves the award's stored status as it was.
                    if (!response.IsSuccessStatusCode) continue;

                    // The whole response body is used as the new status text, with nothing trimmed
                    // or parsed.
                    var resultContent = await response.Content.ReadAsStringAsync();


                    // Saves the reply as SignFlowStatus and writes back the award's own
                    // DocFieldId, so the id stays the same. UpdateSignFlowStatus also writes the
                    // status id carried by this award object.
                    await UpdateSignFlowStatus(SigniflowItem, SigniflowItem.DocFieldId, resultContent);

                    // Only an exact "Completed" reply advances the award, to status 5. Because
                    // "Completed" is now stored, the filter above skips this award on later polls.
                    // Any other reply is stored, and the award is polled again next time.
                    if (resultContent == "Completed")
                    {
                        await UpdateDisputeAwardStatus(SigniflowItem.DispAId, (int)DisputeAwardStatus.TobeDistributedToCMO);

                    }
                }

            }
            // Returns the list chosen before polling, so the result also holds awards whose
            // request failed.
            return _disputeAwards;
        }


        public async Task<DisputeAward> GetDisputeAwardsFromId(int id)
        {
            // Returns null when no award has this id. The update methods below rely on that null
            // to throw, which makes them return false.
            DisputeAward disputeAward = _context.DisputeAward.FirstOrDefault(x => x.DispAId == id);
            return disputeAward;
        }

        public async Task<Peruser> GetPeruserFromId(int id)
        {
            // Returns null when no peruser has this id, including soft-deleted rows, since
            // PeruserIsDeleted is not checked.
            Peruser peruser = _context.Peruser.FirstOrDefault(x => x.PeruserId == id);
            return peruser;
        }

        public async Task<Commissioner> GetCommissionerFromId(int id)
        {
            // Returns null when no commissioner has this id.
            Commissioner commissioner = _context.Commissioner.FirstOrDefault(x => x.CommissionerID== id);
            return commissioner;
        }

        public async Task<CaseManagementOfficer> GetCaseManagementOfficerFromId(int id)
        {
            // Returns null when no officer has this id.
            CaseManagementOfficer casemanagementofficer = _context.CaseManagementOfficer.FirstOrDefault(x => x.Id == id);
            return casemanagementofficer;
        }

        public async Task<CaseManagementOfficer> GetCaseManagementOfficerFromEmail(string email)
        {
            // The email match is exact. If several officers share an email, the query has no
            // ordering, so which one is returned is left to the database.
            CaseManagementOfficer casemanagementofficer = _context.CaseManagementOfficer.FirstOrDefault(x => x.CMOEmail == email);
            return casemanagementofficer;
        }
        public Task<bool> CreateDisputeAward(AddNewDisputeAwardFormModel addNewDisputeAwardFormModel)
        {
            try
            {
                // New awards always start as NotAssigned and not deleted. The peruser, perused
                // file and sign-flow fields are left unset here.
                _context.DisputeAward.Add(new DisputeAward()
                {
                    DispACmscaseNum = addNewDisputeAwardFormModel.DispACmscaseNum,
                    DispAApplicantName = addNewDisputeAwardFormModel.DispAApplicantName,
                    DispACommissionerName = addNewDisputeAwardFormModel.DispACommissionerName,
                    DispACommissionerEmail = addNewDisputeAwardFormModel.DispACommissionerEmail,
                    DispACmoemail = addNewDisputeAwardFormModel.DispACmoemail,
                    DispAStatusId = (short)DisputeAwardStatus.NotAssigned,
                    DispAInitialAwardFile = addNewDisputeAwardFormModel.DispAInitialAwardFile,
                    DispAIsDeleted = false
                });

                // If this save throws, the added entity stays in the context's change tracker, so
                // a later SaveChanges on the same context tries to insert it again.
                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }

        }

        public  Task<bool> CreateCommissioner(AddNewCommissionerFormModel addNewCommissionerFormModel)
        {
            try
            {
                // Only name, contact number and email are copied from the form.
                _context.Commissioner.Add(new Commissioner()
                {
                    Name = addNewCommissionerFormModel.Name,
                    ContactNo = addNewCommissionerFormModel.ContactNo,
                    EmailAddress = addNewCommissionerFormModel.EmailAddress,
                    
                    
                });

                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }
        }

            public  Task<bool> CreateCaseManagementOfficer(AddNewCaseManagementOfficerFormModel addNewCaseManagementOfficerFormModel)
            {
                try
                {
                    // Only the officer name and email are copied from the form.
                    _context.CaseManagementOfficer.Add(new CaseManagementOfficer()
                    {
                        CMO = addNewCaseManagementOfficerFormModel.CMO,
                        CMOEmail = addNewCaseManagementOfficerFormModel.CMOEmail

                    });

                    _context.SaveChanges();
                    return Task.FromResult(true);

                }

                catch (System.Exception ex)
                {
                    return Task.FromResult(false);
                }
            }

        
        /// <summary>
        /// A null PeruserID clears the assignment. The award's status is not changed here and is
        /// set separately through UpdateDisputeAwardStatus.
        /// </summary>
        public Task<bool> AddDisputeAwardPeruser(int DisputeAwardID, int? PeruserID)
        {
            try
            {
                // Find returns null for an unknown id, and setting the property then throws, so
                // the method returns false and nothing is saved.
                var disp_award = _context.DisputeAward.Find(DisputeAwardID);
                disp_award.DispAPeruserId = PeruserID;
                // Update marks every property of the award as modified, so the save writes all of
                // its current values, not only the peruser id.
                _context.Update(disp_award);
                _context.SaveChanges();

                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }

        }

     

        /// <summary>
        /// Takes any int, not only enum values. In an unchecked context the short cast wraps values
        /// out of range, so 65537 would be stored as 1.
        /// </summary>
        public Task<bool> UpdateDisputeAwardStatus(int DisputeAwardID, int DisputeAwardStatusID)
        {
            try
            {
                var disp_award = _context.DisputeAward.Find(DisputeAwardID);
                disp_award.DispAStatusId = (short?)DisputeAwardStatusID;
                _context.Update(disp_award);
                _context.SaveChanges();

                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }

        }

        public  Task<bool> AddPerusedAwardFile(int DisputeAwardID, byte[] PerusedFile)
        {
            try
            {
                // An unknown id leaves disp_award null, the assignment throws, and the method
                // returns false.
                var disp_award = _context.DisputeAward.Find(DisputeAwardID);
                disp_award.DispAPerusedAwardFile = PerusedFile;
                _context.Update(disp_award);
                _context.SaveChanges();

                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }

        }

        /// <summary>
        /// Copies only the case number, applicant, commissioner name and email, CMO email and
        /// status from the passed award. Files, peruser, sign-flow fields and rejected reason keep
        /// their stored values.
        /// </summary>
        public async Task<bool> UpdateDisputeAward(DisputeAward disputeAward)
        {
            try
            {
                DisputeAward dsp = new DisputeAward();
                 dsp = await GetDisputeAwardsFromId(disputeAward.DispAId);
                dsp.DispACmscaseNum = disputeAward.DispACmscaseNum;
                dsp.DispAApplicantName = disputeAward.DispAApplicantName;
                dsp.DispACommissionerName = disputeAward.DispACommissionerName;
                dsp.DispACommissionerEmail = disputeAward.DispACommissionerEmail;
                dsp.DispACmoemail = disputeAward.DispACmoemail;
                dsp.DispAStatusId = disputeAward.DispAStatusId;
                // No Update call is made, so what gets saved depends on the context tracking the
                // entity that GetDisputeAwardsFromId loaded.
                _context.SaveChanges();
                    
                

                return true;

            }
            catch (System.Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// Copies the same six fields as UpdateDisputeAward and adds RejectedReason. Passing a null
        /// reason clears the stored one.
        /// </summary>
        public async Task<bool> UpdateDisputeAwardRejectedReason(DisputeAward disputeAward)
        {
            try
            {
                DisputeAward dsp = new DisputeAward();
                dsp = await GetDisputeAwardsFromId(disputeAward.DispAId);
                dsp.DispACmscaseNum = disputeAward.DispACmscaseNum;
                dsp.DispAApplicantName = disputeAward.DispAApplicantName;
                dsp.DispACommissionerName = disputeAward.DispACommissionerName;
                dsp.DispACommissionerEmail = disputeAward.DispACommissionerEmail;
                dsp.DispACmoemail = disputeAward.DispACmoemail;
                dsp.DispAStatusId = disputeAward.DispAStatusId;
                dsp.RejectedReason = disputeAward.RejectedReason;
                _context.SaveChanges();



                return true;

            }
            catch (System.Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// Copies the same six fields as UpdateDisputeAward and then sets CMONotified to true
        /// whatever the passed award holds, so it never clears the flag.
        /// </summary>
        public async Task<bool> UpdateDisputeAwardCMONotified(DisputeAward disputeAward)
        {
            try
            {
                DisputeAward dsp = new DisputeAward();
                dsp = await GetDisputeAwardsFromId(disputeAward.DispAId);
                dsp.DispACmscaseNum = disputeAward.DispACmscaseNum;
                dsp.DispAApplicantName = disputeAward.DispAApplicantName;
                dsp.DispACommissionerName = disputeAward.DispACommissionerName;
                dsp.DispACommissionerEmail = disputeAward.DispACommissionerEmail;
                dsp.DispACmoemail = disputeAward.DispACmoemail;
                dsp.DispAStatusId = disputeAward.DispAStatusId;
                dsp.CMONotified = true;
                _context.SaveChanges();

                return true;

            }
            catch (System.Exception ex)
            {
                return false;
            }


        }


        /// <summary>
        /// Saves a soft-delete flag on the award with this id instead of removing the row, and
        /// resets the status to NotAssigned. Its other fields keep their stored values.
        /// </summary>
        public Task<bool> DeleteDisputeAward(int DisputeAwardID, AddNewDisputeAwardFormModel addNewDisputeAwardFormModel)
        {
            try
            {
                // The form's case number, applicant, commissioner and CMO email values are written
                // too, so the soft-deleted row takes the caller's values. If Find returns null,
                // Entry throws and the method returns false.
                _context.Entry(_context.DisputeAward.Find(DisputeAwardID)).CurrentValues.SetValues(new
                {
                    DispACmscaseNum = addNewDisputeAwardFormModel.DispACmscaseNum,
                    DispAApplicantName = addNewDisputeAwardFormModel.DispAApplicantName,
                    DispACommissionerName = addNewDisputeAwardFormModel.DispACommissionerName,
                    DispACommissionerEmail = addNewDisputeAwardFormModel.DispACommissionerEmail,
                    DispACmoemail = addNewDisputeAwardFormModel.DispACmoemail,
                    DispAStatusId = (short)DisputeAwardStatus.NotAssigned,
                    DispAIsDeleted = true
                });

                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }


        }


        /// <summary>
        /// Sorted by officer name, for display in lists.
        /// </summary>
        public Task<List<CaseManagementOfficer>> GetAllCaseManagementOfficers()
        {
            List<CaseManagementOfficer> casemanagementofficer = new List<CaseManagementOfficer>();
            casemanagementofficer = _context.CaseManagementOfficer.OrderBy(x => x.CMO).ToList();
            return Task.FromResult(casemanagementofficer);
        }

        /// <summary>
        /// Returns a list, empty when nothing matches, instead of a single officer or null.
        /// </summary>
        public Task<List<CaseManagementOfficer>> GetCaseManagementOfficerViaID(int Id)
        {
            List<CaseManagementOfficer> casemanagementofficer = new List<CaseManagementOfficer>();
            casemanagementofficer = _context.CaseManagementOfficer.Where(x => x.Id == Id).ToList();
            return Task.FromResult(casemanagementofficer);
        }


        /// <summary>
        /// Looks up officers by exact email and returns every match, so a duplicate email gives
        /// more than one entry.
        /// </summary>
        public Task<List<CaseManagementOfficer>> GetCaseManagementOfficerID(string CMOEmail)
        {
            List<CaseManagementOfficer> casemanagementofficer = new List<CaseManagementOfficer>();
            casemanagementofficer = _context.CaseManagementOfficer.Where(x => x.CMOEmail == CMOEmail).ToList();
            return Task.FromResult(casemanagementofficer);
        }


        /// <summary>
        /// Sorted by commissioner name.
        /// </summary>
        public Task<List<Commissioner>> GetAllCommissioners()
        {
            List<Commissioner> commissioner = new List<Commissioner>();
            commissioner = _context.Commissioner.OrderBy(x => x.Name).ToList();
            return Task.FromResult(commissioner);
        }

        /// <summary>
        /// Returns an empty list rather than null when the id is unknown.
        /// </summary>
        public Task<List<Commissioner>> GetCommissionerViaID(int CommissionerID)
        {
            List<Commissioner> commissioner = new List<Commissioner>();
            commissioner = _context.Commissioner.Where(x => x.CommissionerID == CommissionerID).ToList();
            return Task.FromResult(commissioner);
        }


        /// <summary>
        /// Looks up commissioners by exact name and returns every match, since names are not
        /// checked for uniqueness here.
        /// </summary>
        public Task<List<Commissioner>> GetCommissionerID(string CommissionerName)
        {
            List<Commissioner> commissioner = new List<Commissioner>();
            commissioner = _context.Commissioner.Where(x => x.Name == CommissionerName).ToList();
            return Task.FromResult(commissioner);
        }

        /// <summary>
        /// Includes soft-deleted perusers, because PeruserIsDeleted is not filtered and no order is
        /// applied.
        /// </summary>
        public Task<List<Peruser>> GetAllPerusers()
        {
            List<Peruser> perusers = new List<Peruser>();
            perusers = _context.Peruser.ToList();
            return Task.FromResult(perusers);
        }

        /// <summary>
        /// Returns awards in any status, including soft-deleted ones, whose assigned peruser
        /// matches this id.
        /// </summary>
        public Task<List<DisputeAward>> GetAllPeruserDisputeAwards(int PeruserID)
        {
            List<DisputeAward> disputeAwards = new List<DisputeAward>();
            disputeAwards = _context.DisputeAward.Where(x => x.DispAPeruserId == PeruserID).ToList();
            return Task.FromResult(disputeAwards);
        }

        public Task<bool> CreatePeruser(AddNewPeruserFormModel addNewPeruserFormModel)
        {


            try
            {
                // New perusers always start with PeruserIsDeleted set to false.
                _context.Peruser.Add(new Peruser()
                {
                    PeruserFirstname = addNewPeruserFormModel.PeruserFirstname,
                    PeruserSurname = addNewPeruserFormModel.PeruserSurname,
                    PeruserEmail = addNewPeruserFormModel.PeruserEmail,
                    PeruserTitle = addNewPeruserFormModel.PeruserTitle,
                    PeruserIsDeleted = false
                });

                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }

        }

        /// <summary>
        /// Always writes PeruserIsDeleted as false, so updating a soft-deleted peruser through this
        /// method restores it. If Find returns null, Entry throws and the method returns false.
        /// </summary>
        public Task<bool> UpdatePeruser(int PeruserID, AddNewPeruserFormModel addNewPeruserFormModel)
        {


            try
            {
                _context.Entry(_context.Peruser.Find(PeruserID)).CurrentValues.SetValues(new
                {
                    PeruserFirstname = addNewPeruserFormModel.PeruserFirstname,
                    PeruserSurname = addNewPeruserFormModel.PeruserSurname,
                    PeruserEmail = addNewPeruserFormModel.PeruserEmail,
                    PeruserTitle = addNewPeruserFormModel.PeruserTitle,
                    PeruserIsDeleted = false
                });

                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }

        }

        /// <summary>
        /// Copies the name, surname, email and title onto the stored peruser and forces
        /// PeruserIsDeleted to false, like the id-based overload. An unknown id makes the lookup
        /// return null, and the method returns false.
        /// </summary>
        public async Task<bool> UpdatePeruser(Peruser peruser)
        {


            try
            {
                Peruser prs = new Peruser();
                prs = await GetPeruserFromId(peruser.PeruserId);
                prs.PeruserFirstname = peruser.PeruserFirstname;
                prs.PeruserSurname = peruser.PeruserSurname;
                prs.PeruserEmail = peruser.PeruserEmail;
                prs.PeruserTitle = peruser.PeruserTitle;
                prs.PeruserIsDeleted = false;
                _context.SaveChanges();

                return true;

            }
            catch (System.Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// Copies name, contact number and email onto the stored commissioner. Awards keep the
        /// commissioner's name and email as their own text fields, so this change does not reach
        /// existing awards.
        /// </summary>
        public async Task<bool> UpdateCommissioner(Commissioner commissioner)
        {


            try
            {
                Commissioner cmr = new Commissioner();
                cmr = await GetCommissionerFromId(commissioner.CommissionerID);
                cmr.Name = commissioner.Name;
                cmr.ContactNo = commissioner.ContactNo;
                cmr.EmailAddress = commissioner.EmailAddress;
               
                _context.SaveChanges();

                return true;

            }
            catch (System.Exception ex)
            {
                return false;
            }

        }


        /// <summary>
        /// Copies the officer name and email. Awards hold the CMO email as text in DispACmoemail,
        /// so renaming an officer's email does not update awards already linked to the old one.
        /// </summary>
        public async Task<bool> UpdateCaseManagementOfficer(CaseManagementOfficer caseManagementOfficer)
        {


            try
            {
                CaseManagementOfficer cmo = new CaseManagementOfficer();
                cmo = await GetCaseManagementOfficerFromId(caseManagementOfficer.Id);
                cmo.CMO = caseManagementOfficer.CMO;
                cmo.CMOEmail = caseManagementOfficer.CMOEmail;

                _context.SaveChanges();

                return true;

            }
            catch (System.Exception ex)
            {
                return false;
            }

        }


        /// <summary>
        /// Overwrites the same six core fields as UpdateDisputeAward with the passed award's
        /// values, and sets both the sign-flow status text and the document id from the separate
        /// arguments.
        /// </summary>
        public async Task<bool> UpdateSignFlowStatus(DisputeAward disputeAward, string docFlowId, string signflowStatus)
        {
            try
            {
                DisputeAward dsp = new DisputeAward();
                dsp = await GetDisputeAwardsFromId(disputeAward.DispAId);
                dsp.DispACmscaseNum = disputeAward.DispACmscaseNum;
                dsp.DispAApplicantName = disputeAward.DispAApplicantName;
                dsp.DispACommissionerName = disputeAward.DispACommissionerName;
                dsp.DispACommissionerEmail = disputeAward.DispACommissionerEmail;
                dsp.DispACmoemail = disputeAward.DispACmoemail;
                dsp.DispAStatusId = disputeAward.DispAStatusId;
                dsp.SignFlowStatus = signflowStatus;
                dsp.DocFieldId = docFlowId;
                _context.SaveChanges();



                return true;

            }
            catch (System.Exception ex)
            {
                return false;
            }

        }





        /// <summary>
        /// Saves the soft-delete flag on the peruser with this id. The Peruser overload below
        /// removes the row instead.
        /// </summary>
        public Task<bool> DeletePeruser(int PeruserID, AddNewPeruserFormModel addNewPeruserFormModel)
        {
            try
            {
                // Writes the form's name, email and title values as well as setting the flag, so
                // the stored details take the caller's values.
                _context.Entry(_context.Peruser.Find(PeruserID)).CurrentValues.SetValues(new
                {
                    PeruserFirstname = addNewPeruserFormModel.PeruserFirstname,
                    PeruserSurname = addNewPeruserFormModel.PeruserSurname,
                    PeruserEmail = addNewPeruserFormModel.PeruserEmail,
                    PeruserTitle = addNewPeruserFormModel.PeruserTitle,
                    PeruserIsDeleted = true
                });

                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }

        }

        /// <summary>
        /// Removes the row outright. If the row no longer exists, the save affects no rows, EF Core
        /// throws a concurrency exception, and the method returns false.
        /// </summary>
        public Task<bool> DeletePeruser(Peruser peruser)
        {
            try
            {
                _context.Peruser.Remove(peruser);
                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// A hard delete, since Commissioner has no delete flag in this class. Awards keep the
        /// commissioner's name and email text after the row is gone.
        /// </summary>
        public Task<bool> DeleteCommissioner(Commissioner commissioner)
        {
            try
            {
                _context.Commissioner.Remove(commissioner);
                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// A hard delete of the officer row. Awards keep their DispACmoemail text, so lookups by
        /// that email return null afterwards.
        /// </summary>
        public Task<bool> DeleteCaseManagementOfficer(CaseManagementOfficer casemanagementofficer)
        {
            try
            {
                _context.CaseManagementOfficer.Remove(casemanagementofficer);
                _context.SaveChanges();
                return Task.FromResult(true);

            }
            catch (System.Exception ex)
            {
                return Task.FromResult(false);
            }
        }
    }
}
