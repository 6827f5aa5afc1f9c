global using AISkillLevel = Soccer.Soccer.AISkillLevel;
