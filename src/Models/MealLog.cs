/*
 * Database row recording that a meal, by name, was logged with its calories at a given time.
 */
using System;
using SQLite;

namespace Calorie_Counter.Models
{
    public class MealLog
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string MealName { get; set; } = "";
        public int Calories { get; set; }
        public DateTime Date { get; set; }
    }
}
