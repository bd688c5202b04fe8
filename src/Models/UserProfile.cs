/*
 * Single stored user profile row with name, photo path, body measurements, gender and activity
 * level; its Id stays 1.
 */
using SQLite;

namespace Calorie_Counter.Models
{
    public class UserProfile
    {
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public string ProfileImagePath { get; set; } = "";
        public string Name { get; set; } = "";
        public int Age { get; set; }
        public int Height { get; set; }
        public int Weight { get; set; }
        public string Gender { get; set; } = "";
        public string ActivityLevel { get; set; } = "";
    }
}
