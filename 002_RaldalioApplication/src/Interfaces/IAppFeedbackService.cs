/*
 * Contract for feedback, seen from two sides. On the caller's side it sends, lists, changes, adds
 * notes to, withdraws and resends their own reports, and counts or marks new answers as seen. On
 * the reader's side it lists all reports, gets one, watches for new ones, clears, answers and
 * imports answers. Permission checks, reach checks on a report or note, and a refusal string for a
 * note's file complete it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

public interface IAppFeedbackService
{
    Task<bool> CallerMayReadAsync();
    Task<bool> CallerMayMarkUrgentAsync();
    Task<int> SendAsync(SendFeedbackRequest request);
    Task<List<FeedbackSentDto>> GetMineAsync();
    /// <summary>
    /// The overload that takes an id returns one of the caller's reports, while the parameterless
    /// one lists them all.
    /// </summary>
    Task<FeedbackMineDto> GetMineAsync(int id);
    Task<FeedbackMineDto> ChangeMineAsync(int id, ChangeFeedbackRequest request);
    Task<int?> AddMineAsync(int id, AddFeedbackNoteRequest request, bool stillHappening);
    Task<FeedbackMineDto> WithdrawMineAsync(int id, WithdrawFeedbackRequest request);
    Task<FeedbackMineDto> SendAgainMineAsync(int id);
    Task<List<FeedbackReportDto>> GetAllAsync();
    Task<FeedbackReportDto> GetAsync(int id);
    Task<FeedbackWatch> WatchAsync(int? afterId, DateTime? activitySince = null);
    Task<int> ClearAsync(ClearFeedbackRequest request);
    Task<FeedbackReportDto> AnswerAsync(int id, AnswerFeedbackRequest request);
    Task<ImportFeedbackAnswersResult> ImportAnswersAsync(ImportFeedbackAnswersRequest request);
    Task<int> CountMyNewAnswersAsync();
    Task<int> MarkMineSeenAsync();
    /// <summary>
    /// Marks a single report as seen and returns a nullable bool, while the overload with no id
    /// returns an int.
    /// </summary>
    Task<bool?> MarkMineSeenAsync(int id);
    Task<bool> ReachesAsync(int id);
    Task<bool> ReachesNoteAsync(int noteId);
    Task<string> NoteFileRefusalAsync(int noteId, string category, string fileName, long bytes);
}
