/*
 * Single stored calorie goal: the goal type text and the TDEE figure that each day is judged
 * against.
 */
using SQLite;
using Microsoft.Maui.Graphics;
namespace Calorie_Counter.Models
{
    public class UserGoal
    {
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public string Goal { get; set; } = string.Empty;
        public int TDEE { get; set; }

    }
}
