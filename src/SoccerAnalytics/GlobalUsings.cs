// SportBagData names the skills manager without its namespace (Soccer): this alias resolves it.
global using SkillsManager = Soccer.SkillsManager;
