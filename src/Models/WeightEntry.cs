/*
 * Database row for one weight measurement and the date it was taken.
 */
using System;
using SQLite;

namespace Calorie_Counter.Models
{
    public class WeightEntry
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public double Weight { get; set; }
        public DateTime Date { get; set; }
    }
}
