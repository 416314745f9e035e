/*
 * Loads up to 200 closed cash sessions, newest closing time first and with their users, into an
 * observable list for display. The constructor creates its own database context, applies pending
 * migrations and loads the list once, so it is not refreshed afterwards.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels
{
    public class ShiftHistoryViewModel : ObservableObject
    {
        private readonly AppDbContext _db;
        private readonly User _currentUser;

        public ObservableCollection<CashSession> Sessions { get; } = new();

        /// <summary>
        /// A user with no role, or whose role cannot view reports, gets the restricted view.
        /// </summary>
        public bool IsAdminView => _currentUser.Role?.CanViewReports ?? false;

        public ShiftHistoryViewModel(User currentUser)
        {
            _currentUser = currentUser;
            _db = new AppDbContext();
            _db.Database.Migrate();
            LoadSessions();
        }

        private void LoadSessions()
        {
            Sessions.Clear();
            IQueryable<CashSession> query = _db.CashSessions
                .Include(s => s.User)
                .Where(s => s.Status == CashSessionStatus.Closed);

            // A non-admin sees only their own closed shifts
            if (!IsAdminView)
                query = query.Where(s => s.UserId == _currentUser.Id);

            // Sorting and the 200-row cap run in the database query before the results are copied
            // into the collection.
            foreach (var session in query.OrderByDescending(s => s.ClosedAt).Take(200).ToList())
                Sessions.Add(session);
        }
    }
}
