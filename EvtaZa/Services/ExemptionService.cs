/*
 * Reads and writes exemption applications and their related rows (notes, affidavits, status
 * records, history entries, exemption types and levy numbers) through EvtaZaContext. Every method
 * opens its own context in a using block and disposes it before returning. Entities handed back
 * are therefore no longer tracked, and a caller that edits one must pass it back through an Update
 * method to store the change. Deletion is soft: the Delete methods set a flag, and most list
 * readers skip flagged rows by enumerating the whole table and filtering in memory. Status filters
 * compare ExemptionStatusId with the position of a value in the nested ExemptStatuses enum. The
 * Task-returning signatures wrap work that has already finished synchronously.
 */
using EvtaZa.Data;
using EvtaZa.Data.FormModels;
using EvtaZa.Data.GeneratedModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaZa.Services
{
    public class ExemptionService
    {
        /// <summary>
        /// The values take default numbering from their order, from Default = 0 to Draft = 9. The
        /// filters below compare them with ExemptionStatusId after an int? cast, so Submitted
        /// matches 1, Approved 3, Declined 4, PendingReview 5, ReviewInProgress 6, MeetingScheduled
        /// 7 and MeetingHeld 8. Inserting or reordering a member changes which stored ids each
        /// filter matches. This enum is separate from the ExemptionStatuses type read by
        /// GetExemptionStatus.
        /// </summary>
        public enum ExemptStatuses
        {
            Default,
            Submitted,
            DetailsMissing,
            Approved,
            Declined,
            PendingReview,
            ReviewInProgress,
            MeetingScheduled,
            MeetingHeld,
            Draft
        }

        #region Get
        /// <summary>
        /// Returns every exemption not flagged IsDeleted, in the order the database yields them. An
        /// empty table gives an empty array, not null.
        /// </summary>
        public async Task<ExemptionApplicant[]> GetAllExemptions()
        {
            List<ExemptionApplicant> exemptionApplicants = new List<ExemptionApplicant>();
            using (var _context = new EvtaZaContext())
            {
                var exemptions = _context.ExemptionApplicant;
                // Enumerating the DbSet loads every row, deleted ones included, and the IsDeleted
                // test then runs in memory, once per row.
                foreach (var exemption in exemptions)
                {
                    if (!exemption.IsDeleted)
                    {
                        exemptionApplicants.Add(exemption);
                    }
                }
            }
            // Task.FromResult wraps the finished array, so awaiting it does no further work; the
            // database read completed before this line.
            return await Task.FromResult(exemptionApplicants.ToArray());
        }

        // returns exemptions created by a particular user
        public async Task<ExemptionApplicant[]> GetUserExemptions(string UserId)
        {
            List<ExemptionApplicant> exemptionApplicants = new List<ExemptionApplicant>();
            using (var _context = new EvtaZaContext())
            {
                var exemptions = _context.ExemptionApplicant;
                foreach (var exemption in exemptions)
                {
                    // This uses C# string equality, which is ordinal and case-sensitive. Passing
                    // null selects the rows whose UserId is null.
                    if (exemption.UserId == UserId && !exemption.IsDeleted)
                    {
                        exemptionApplicants.Add(exemption);
                    }
                }
            }
            return await Task.FromResult(exemptionApplicants.ToArray());
        }

        /// <summary>
        /// Finds the row by primary key. Find returns null when no row has that key, and it returns
        /// a row flagged IsDeleted just the same, since no flag check is made here.
        /// </summary>
        public Task<ExemptionApplicant> GetExemption(int ExcemptionId)
        {
            ExemptionApplicant exemptionApplicant = new ExemptionApplicant();
            using (var _context = new EvtaZaContext())
            {
                exemptionApplicant = _context.ExemptionApplicant.Find(ExcemptionId);
            }
            return Task.FromResult(exemptionApplicant);
        }

        /// <summary>
        /// Picks the exemption with the greatest DateOfCreation, whether or not it is flagged
        /// deleted. On an empty table Last() throws InvalidOperationException rather than returning
        /// null.
        /// </summary>
        public Task<ExemptionApplicant> GetLatestExemption()
        {
            ExemptionApplicant exemptionApplicant = new ExemptionApplicant();
            using (var _context = new EvtaZaContext())
            {
                exemptionApplicant = _context.ExemptionApplicant.OrderBy(x => x.DateOfCreation).Last();
            }
            return Task.FromResult(exemptionApplicant);
        }
        #endregion


        #region Create_Update_Delete
        public Task<int> CreateExemption(ExemptionApplicant exemptionApplicant)
        {
            using (var _context = new EvtaZaContext())
            {
                _context.ExemptionApplicant.Add(exemptionApplicant);
                _context.SaveChanges();
            }
            // SaveChanges either succeeds or throws, so a completed call always yields the id of
            // the row it stored.
            return Task.FromResult(exemptionApplicant.ExemptionId);
        }

        /// <summary>
        /// EF Core's Update marks every property of the passed entity as modified, so all its
        /// columns are written, not only the changed ones. Pass an entity with every field filled,
        /// for example one read through GetExemption. The result is true whenever SaveChanges does
        /// not throw.
        /// </summary>
        public Task<bool> UpdateExemption(ExemptionApplicant exemptionApplicant)
        {
            using (var _context = new EvtaZaContext())
            {
                _context.ExemptionApplicant.Update(exemptionApplicant);
                _context.SaveChanges();
            }
            return Task.FromResult(true);
        }

        // set IsDeleted == true
        public Task<bool> DeleteExemption(int ExemptionId)
        {
            ExemptionApplicant _ExemptionApplicant = new ExemptionApplicant();
            using (var _context = new EvtaZaContext())
            {
                // For an unknown id, Find yields null and the assignment below throws a
                // NullReferenceException before anything is saved. The row itself stays in the
                // table with IsDeleted set, so GetExemption and GetLatestExemption can still
                // return it.
                _ExemptionApplicant = _context.ExemptionApplicant.Find(ExemptionId);
                _ExemptionApplicant.IsDeleted = true;
                _context.ExemptionApplicant.Update(_ExemptionApplicant);
                _context.SaveChanges();
            }
            return Task.FromResult(true);
        }
        #endregion

        #region GetAllKindsOfExemptions
        // returns exemptions to be reviewd
        public Task<ExemptionApplicant[]> GetAllExemptionsToReview()
        {
            List<ExemptionApplicant> exemptionApplicants = new List<ExemptionApplicant>();
            using (var _context = new EvtaZaContext())
            {
                var exemptions = _context.ExemptionApplicant;
                foreach (var exemption in exemptions)
                {
                    if (!exemption.IsDeleted)
                    {
                        // A row is ready for review when its status is Submitted (1),
                        // PendingReview (5) or ReviewInProgress (6). A null ExemptionStatusId
                        // equals none of these lifted comparisons, so such rows are left out.
                        if ((exemption.ExemptionStatusId == (int?)ExemptStatuses.Submitted) ||
                            (exemption.ExemptionStatusId == (int?)ExemptStatuses.PendingReview) ||
                            (exemption.ExemptionStatusId == (int?)ExemptStatuses.ReviewInProgress))
                        {
                            exemptionApplicants.Add(exemption);
                        }
                    }
                }
            }
            return Task.FromResult(exemptionApplicants.ToArray());
        }

        // returns approved exemptions
        public async Task<ExemptionApplicant[]> GetAllApprovedExemptions()
        {
            List<ExemptionApplicant> exemptionApplicants = new List<ExemptionApplicant>();
            using (var _context = new EvtaZaContext())
            {
                var exemptions = _context.ExemptionApplicant;
                foreach (var exemption in exemptions)
                {
                    if (!exemption.IsDeleted)
                    {
                        // Only status id 3 matches. A row with a null status id is skipped.
                        if (exemption.ExemptionStatusId == (int?)ExemptStatuses.Approved)
                        {
                            exemptionApplicants.Add(exemption);
                        }
                    }
                }
            }
            return await Task.FromResult(exemptionApplicants.ToArray());
        }

        // returns declined exemptions
        public async Task<ExemptionApplicant[]> GetAllDeclinedExemptions()
        {
            List<ExemptionApplicant> exemptionApplicants = new List<ExemptionApplicant>();
            using (var _context = new EvtaZaContext())
            {
                var exemptions = _context.ExemptionApplicant;
                foreach (var exemption in exemptions)
                {
                    if (!exemption.IsDeleted)
                    {
                        // Only status id 4 matches, with null ids skipped as above.
                        if (exemption.ExemptionStatusId == (int?)ExemptStatuses.Declined)
                        {
                            exemptionApplicants.Add(exemption);
                        }
                    }
                }
            }
            return await Task.FromResult(exemptionApplicants.ToArray());
        }
        #endregion

        #region ExemptionNoteCrud

        /// <summary>
        /// Returns the non-deleted notes whose ExemptionID equals the argument, read and unread
        /// alike. GetUnReadExemptionNotes narrows the same set by IsRead.
        /// </summary>
        public async Task<ExemptionNote[]> GetExemptionNotes(int ExemptionId)
        {
            List<ExemptionNote> exemptionNotes = new List<ExemptionNote>();
            using (var _context = new EvtaZaContext())
            {
                var _exemptionNotes = _context.ExemptionNote;
                foreach (var note in _exemptionNotes)
                {
                    if (!note.IsDeleted)
                    {
                        if (note.ExemptionID == ExemptionId)
                        {
                            exemptionNotes.Add(note);
                        }
                    }
                }
            }
            return await Task.FromResult(exemptionNotes.ToArray());
        }

        public async Task<ExemptionNote[]> GetUnReadExemptionNotes(int ExemptionId)
        {
            List<ExemptionNote> exemptionNotes = new List<ExemptionNote>();
            using (var _context = new EvtaZaContext())
            {
                var _exemptionNotes = _context.ExemptionNote;
                foreach (var note in _exemptionNotes)
                {
                    // All three tests must pass. A note stops appearing here once
                    // MarkExemptionNoteAsRead sets IsRead, or once DeleteExemptionNote sets
                    // IsDeleted.
                    if (!note.IsDeleted && note.ExemptionID == ExemptionId && !note.IsRead)
                    {
                        exemptionNotes.Add(note);
                    }
                }
            }
            return await Task.FromResult(exemptionNotes.ToArray());
        }

        /// <summary>
        /// Adds the note and saves it. A failed save surfaces as an exception from SaveChanges, not
        /// as a false result.
        /// </summary>
        public async Task<bool> CreateExemptionNote(ExemptionNote exemptionNote)
        {
            using (var _context = new EvtaZaContext())
            {
                _context.ExemptionNote.Add(exemptionNote);
                _context.SaveChanges();
            }
            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteExemptionNote(int ExemptionNoteId)
        {
            ExemptionNote exemptionNote = new ExemptionNote();
            using (var _context = new EvtaZaContext())
            {
                // Uses the same soft-delete steps as DeleteExemption. An unknown id makes Find
                // return null, and the next line throws.
                exemptionNote = _context.ExemptionNote.Find(ExemptionNoteId);
                exemptionNote.IsDeleted = true;
                _context.ExemptionNote.Update(exemptionNote);
                _context.SaveChanges();
            }
            return await Task.FromResult(true);
        }

        #endregion

        #region ExemptionAffidavitCrud

        /// <summary>
        /// Returns ExemptionAffidavitID as it reads after SaveChanges. That is the value a caller
        /// passes on to GetExemptionAffidavit or CheckExemptionAffidavitComplete.
        /// </summary>
        public Task<int> CreateExemptionAffidavit(ExemptionAffidavit exemptionAffidavit)
        {
            using (var _context = new EvtaZaContext())
            {
                _context.ExemptionAffidavit.Add(exemptionAffidavit);
                _context.SaveChanges();
            }
            return Task.FromResult(exemptionAffidavit.ExemptionAffidavitID);
        }

        /// <summary>
        /// Like UpdateExemption, this writes every column of the passed affidavit, and returns true
        /// unless SaveChanges throws.
        /// </summary>
        public Task<bool> UpdateExemptionAffidavit(ExemptionAffidavit exemptionAffidavit)
        {
            using (var _context = new EvtaZaContext())
            {
                _context.ExemptionAffidavit.Update(exemptionAffidavit);
                _context.SaveChanges();
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Find returns null for an unknown id, and no deleted-flag check is made on the result.
        /// </summary>
        public Task<ExemptionAffidavit> GetExemptionAffidavit(int ExemptionAffivdavitId)
        {
            ExemptionAffidavit exemptionAffidavit = new ExemptionAffidavit();
            using (var _context = new EvtaZaContext())
            {
                exemptionAffidavit = _context.ExemptionAffidavit.Find(ExemptionAffivdavitId);
            }
            return Task.FromResult(exemptionAffidavit);
        }

        public Task<ExemptionAffidavit> GetLastExemptionAffidavit()
        {
            ExemptionAffidavit exemptionAffidavit = new ExemptionAffidavit();
            using (var _context = new EvtaZaContext())
            {
                // Takes the affidavit with the highest ExemptionAffidavitID. Last() throws
                // InvalidOperationException when the table is empty.
                exemptionAffidavit = _context.ExemptionAffidavit.OrderBy(x => x.ExemptionAffidavitID).Last();
            }
            return Task.FromResult(exemptionAffidavit);
        }

        #endregion


        #region IsExemptionComplete

        // start date, end date, address, contact person, telephone,
        // email, activities of business, date of commencment
        // date of registration with council
        public async Task<bool> CheckExemptionComplete(ExemptionFormModel NewExemptionForm)
        {
            // Collects eleven answers as strings, and the form is complete only when none of them
            // is null or empty. Dates go in as their ToString text, so they count as missing only
            // when that text is empty, as it is for a Nullable with no value. Whitespace-only text
            // passes. For example, a null Address2 makes Contains(null) true and the result false,
            // even with the other ten answers filled.
            List<string> Answers = new List<string>();
            bool isComplete;
            using (var _context = new EvtaZaContext())
            {
                Answers.Add(NewExemptionForm.NameOfApplicant);
                Answers.Add(NewExemptionForm.ExemptionStartDate.ToString());
                Answers.Add(NewExemptionForm.ExemptionEndDate.ToString());
                Answers.Add(NewExemptionForm.Address1);
                Answers.Add(NewExemptionForm.Address2);
                Answers.Add(NewExemptionForm.ContactPerson);
                Answers.Add(NewExemptionForm.Telephone);
                Answers.Add(NewExemptionForm.Email);
                Answers.Add(NewExemptionForm.ActivitiesOfBusiness);
                Answers.Add(NewExemptionForm.DateOfCommencementOfBusiness.ToString());
                Answers.Add(NewExemptionForm.DateOfRegistrationWithCouncil.ToString()); ;

                if (Answers.Contains(null) || Answers.Contains(string.Empty))
                {
                    isComplete = false;
                }
                else
                {
                    isComplete = true;
                }
            }
            return await Task.FromResult(isComplete);
        }

        // possible staff precedents, financial stabilitiy
        // operational requirments, statment of legal issues
        // statment of material facts
        public async Task<bool> CheckExemptionAffidavitComplete(int ExemptionAffidavitId)
        {
            ExemptionAffidavit exemptionAffidavit = new ExemptionAffidavit();
            List<string> Answers = new List<string>();
            bool isComplete = false;
            using (var _context = new EvtaZaContext())
            {
                // Find runs before the id test. An id of 0 still queries the database, then skips
                // the checks and returns false. Any other id with no row makes Find return null,
                // and the first Answers.Add throws.
                exemptionAffidavit = _context.ExemptionAffidavit.Find(ExemptionAffidavitId);
                if (ExemptionAffidavitId != 0)
                {
                    Answers.Add(exemptionAffidavit.NameOfApplicant);
                    Answers.Add(exemptionAffidavit.SexOfApplicant);
                    Answers.Add(exemptionAffidavit.ApplicantAssociation);
                    Answers.Add(exemptionAffidavit.MainPlaceOfWork);
                    Answers.Add(exemptionAffidavit.NatureOfApplication);
                    Answers.Add(exemptionAffidavit.StatementOfMaterialFacts);
                    Answers.Add(exemptionAffidavit.PastRecOfCompWthPCCAE);
                    Answers.Add(exemptionAffidavit.SpecialCircumstances);
                    Answers.Add(exemptionAffidavit.PossiblePrecedentSet);
                    Answers.Add(exemptionAffidavit.UnfairCompetition);
                    Answers.Add(exemptionAffidavit.CollectiveBargaining);
                    Answers.Add(exemptionAffidavit.PossibleLabourUnrest);
                    Answers.Add(exemptionAffidavit.IncreasedEmployment);
                    Answers.Add(exemptionAffidavit.Exploitation);
                    Answers.Add(exemptionAffidavit.JobPreservation);
                    Answers.Add(exemptionAffidavit.ConditionsOfEmployment);
                    Answers.Add(exemptionAffidavit.PossibleBenefits);
                    Answers.Add(exemptionAffidavit.HealthAndSafety);
                    Answers.Add(exemptionAffidavit.InfringementOfBasicRights);
                    Answers.Add(exemptionAffidavit.FinancialStability);
                    Answers.Add(exemptionAffidavit.ImpactOnProductivity);
                    Answers.Add(exemptionAffidavit.FutureRelWhtEmpTradeUnion);
                    Answers.Add(exemptionAffidavit.OperationalRequirements);
                    Answers.Add(exemptionAffidavit.StatementOfLegalIssues);
                    Answers.Add(exemptionAffidavit.ExemptionPeriodStartDate.ToString());
                    Answers.Add(exemptionAffidavit.ExemptionPeriodEndDate.ToString());
                    Answers.Add(exemptionAffidavit.NumberAndDescriptionOfVehicles);
                    Answers.Add(exemptionAffidavit.DetailsOfConsHeld);
                    Answers.Add(exemptionAffidavit.ReliefRequired);
                    Answers.Add(exemptionAffidavit.ProofOfAuditedFinStatemnts);
                    Answers.Add(exemptionAffidavit.ScheduledLstOfDocs);
                    Answers.Add(exemptionAffidavit.POSOnAllInterestedParties);
                    Answers.Add(exemptionAffidavit.SubjectOfOtherExemptionApp);
                    Answers.Add(exemptionAffidavit.OtherRelevantInformation);

                    // The 34 answers follow the same rule as CheckExemptionComplete. A single null
                    // or empty entry, such as a blank OtherRelevantInformation, marks the whole
                    // affidavit incomplete.
                    if (Answers.Contains(null) || Answers.Contains(string.Empty))
                    {
                        isComplete = false;
                    }
                    else
                    {
                        isComplete = true;
                    }
                }
            }
            return await Task.FromResult(isComplete);
        }
        #endregion

        #region ExemptionFormStatuses
        /// <summary>
        /// ExemptionStatuses here is the type stored in the context's ExemptionStatuses set, not
        /// the nested ExemptStatuses enum. The instance built first is replaced by Find's result,
        /// which is null for an unknown id.
        /// </summary>
        public Task<ExemptionStatuses> GetExemptionStatus(int ExemptionStatusId)
        {
            ExemptionStatuses exemptionStatuses = new ExemptionStatuses();
            using (var _context = new EvtaZaContext())
            {
                exemptionStatuses = _context.ExemptionStatuses.Find(ExemptionStatusId);
            }
            return Task.FromResult(exemptionStatuses);
        }
        #endregion

        #region ExemptionHistoryCRUD

        public async Task<ExemptionHistory[]> GetExemptionHistory(int ExemptionID)
        {
            List<ExemptionHistory> exemptionHistories = new List<ExemptionHistory>();
            using (var _context = new EvtaZaContext())
            {
                // The table is sorted by ExemptionHistoryID descending before the in-memory filter
                // runs. The filter keeps that order, so entries with the highest ID come first in
                // the returned array.
                var _exemptionHistories = _context.ExemptionHistory.OrderByDescending(x => x.ExemptionHistoryID);
                foreach (var history in _exemptionHistories)
                {
                    if (!history.EH_IsDeleted)
                    {
                        if (history.EH_ExemptionID == ExemptionID)
                        {
                            exemptionHistories.Add(history);
                        }
                    }
                }
            }
            return await Task.FromResult(exemptionHistories.ToArray());
        }

        /// <summary>
        /// Like the other Update methods, this writes every column of the passed history entry and
        /// returns true unless SaveChanges throws.
        /// </summary>
        public Task<bool> UpdateExemptionHistory(ExemptionHistory exemptionHistory)
        {
            using (var _context = new EvtaZaContext())
            {
                _context.ExemptionHistory.Update(exemptionHistory);
                _context.SaveChanges();
            }
            return Task.FromResult(true);
        }
        #endregion

        #region SetMethods

        public async Task<bool> MarkExemptionNoteAsRead(int ExemptionNoteId)
        {
            ExemptionNote exemptionNote = new ExemptionNote();
            using (var _context = new EvtaZaContext())
            {
                // An unknown id makes Find return null, and the next line throws. Otherwise IsRead
                // is stored as true, which drops the note from GetUnReadExemptionNotes.
                exemptionNote = _context.ExemptionNote.Find(ExemptionNoteId);
                exemptionNote.IsRead = true;
                _context.ExemptionNote.Update(exemptionNote);
                _context.SaveChanges();
            }
            return await Task.FromResult(true);
        }
        #endregion

        #region NEW KINDS OF EXEMPTION
        // gets all exemption types
        public async Task<ExemptionType[]> GetAllExemptionTypes()
        {
            List<ExemptionType> exemptionTypes = new List<ExemptionType>();
            using (var _context = new EvtaZaContext())
            {
                var _exemptionTypes = _context.ExemptionType;
                foreach (var type in _exemptionTypes)
                {
                    // Types flagged IsDeleted are skipped. The rest are kept in the order the
                    // database yields them.
                    if (!type.IsDeleted)
                    {
                        exemptionTypes.Add(type);
                    }
                }
            }
            return await Task.FromResult(exemptionTypes.ToArray());
        }

        // gets all levy numbers related to the exemption
        public async Task<List<LevyNumber>> GetExemptionLevyNumbers(int ExemptionID)
        {
            // Unlike the other readers, this returns a List rather than an array. A row is kept
            // when LevyNo_IsDeleted is false and LevyNo_ExemptionID equals the argument.
            List<LevyNumber> levyNumbers = new List<LevyNumber>();
            using (var _context = new EvtaZaContext())
            {
                var levyNos = _context.LevyNumber;
                foreach (var levyNO in levyNos)
                {
                    if (!levyNO.LevyNo_IsDeleted)
                    {
                        if (levyNO.LevyNo_ExemptionID == ExemptionID)
                        {
                            levyNumbers.Add(levyNO);
                        }
                    }
                }
            }
            return await Task.FromResult(levyNumbers);
        }

        // creates a new levy number
        public async Task<bool> CreateExemptionLevyNumber(LevyNumber levyNumber)
        {
            // A levy number is tied to an exemption only by its LevyNo_ExemptionID. The caller
            // sets it before this call, and GetExemptionLevyNumbers filters on it.
            using (var _context = new EvtaZaContext())
            {
                _context.LevyNumber.Add(levyNumber);
                _context.SaveChanges();
            }
            return await Task.FromResult(true);
        }

        // sets IsDeleted to true for the levy number
        public async Task<bool> DeleteExemptionLevyNumber(int ExemptionLevyNumberId)
        {
            LevyNumber levyNumber = new LevyNumber();
            using (var _context = new EvtaZaContext())
            {
                // This soft-deletes through the LevyNo_IsDeleted flag. An unknown id makes Find
                // return null, and the next line throws.
                levyNumber = _context.LevyNumber.Find(ExemptionLevyNumberId);
                levyNumber.LevyNo_IsDeleted = true;
                _context.LevyNumber.Update(levyNumber);
                _context.SaveChanges();
            }
            return await Task.FromResult(true);
        }

        public async Task<ExemptionApplicant[]> GetAllExemptionsWithScheduledMeetings()
        {
            List<ExemptionApplicant> exemptionApplicants = new List<ExemptionApplicant>();
            using (var _context = new EvtaZaContext())
            {
                var exemptions = _context.ExemptionApplicant;
                foreach (var exemption in exemptions)
                {
                    if (!exemption.IsDeleted)
                    {
                        // Only status id 7, MeetingScheduled, matches. Rows with a null status id
                        // are skipped.
                        if ((exemption.ExemptionStatusId == (int?)ExemptStatuses.MeetingScheduled))
                        {
                            exemptionApplicants.Add(exemption);
                        }
                    }
                }
            }
            return await Task.FromResult(exemptionApplicants.ToArray());
        }

        public async Task<ExemptionApplicant[]> GetAllExemptionsWithOutcomes()
        {
            List<ExemptionApplicant> exemptionApplicants = new List<ExemptionApplicant>();
            using (var _context = new EvtaZaContext())
            {
                var exemptions = _context.ExemptionApplicant;
                foreach (var exemption in exemptions)
                {
                    if (!exemption.IsDeleted)
                    {
                        // Only status id 8, MeetingHeld, matches. Rows with Approved or Declined
                        // status are not included here.
                        if ((exemption.ExemptionStatusId == (int?)ExemptStatuses.MeetingHeld))
                        {
                            exemptionApplicants.Add(exemption);
                        }
                    }
                }
            }
            return await Task.FromResult(exemptionApplicants.ToArray());
        }


        #endregion



    }
}
