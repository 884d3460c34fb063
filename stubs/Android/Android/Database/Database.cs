// Stand-in for Mono.Android: Android.Database.ICursor.
using System;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        void Close();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        bool MoveToFirst();
    }
}
