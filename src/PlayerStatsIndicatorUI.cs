/*
 * Fills a four-row stats panel where each row is a strip of tick images. Yellow ticks show the
 * player's skill level and green ticks show the bonus from the current ball. Rows are searched by
 * child name: "name" for the label and "stat_tick_active" for the tick strip.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatsIndicatorUI : MonoBehaviour {

    public Transform accuracy;
    public Transform power;
    public Transform curve;
    public Transform goalkeep;
    public Text total;
    public Text info;

    public void LocalizeTexts(){
        accuracy.Find("name").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ball_accuracy");
        power.Find("name").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ball_power");
        curve.Find("name").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ball_curve");
        goalkeep.Find("name").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("stat_gloves");
        info.text = LocalizationManager.Instance.GetLocaleString("stats_group_info");
        total.text = LocalizationManager.Instance.GetLocaleString("stats_group_total");
    }

    public void UpdateSkillsValues()
    {
        var skills = Soccer.SkillsManager.Instance.GetAllSkills();

        var ball = Manager<BallsManager>.Get().CurrentBall;

        // Skill indices map to rows as 1 accuracy, 0 power, 2 curve, 3 goalkeeping; goalkeeping
        // gets no ball bonus.
        UpdateSkillValueInternal(accuracy, skills[1].Level, ball.SkillAccuracy);
        UpdateSkillValueInternal(power, skills[0].Level, ball.SkillPower);
        UpdateSkillValueInternal(curve, skills[2].Level, ball.SkillCurve);
        UpdateSkillValueInternal(goalkeep, skills[3].Level, 0);
    }

    /// <summary>
    /// With yellow 3 and green 2 on a strip of 10 ticks, ticks 0 to 2 turn yellow, 3 and 4 green,
    /// and 5 to 9 clear; levels beyond the strip length are simply not drawn.
    /// </summary>
    void UpdateSkillValueInternal(Transform skill, int yellow, int green)
    {
        var transform = skill.Find("stat_tick_active");

        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i).GetComponent<Image>();

            if (i < yellow)
            {
                child.color = Color.yellow;
            }
            else if (i >= yellow && i < yellow + green)
            {
                child.color = Color.green;
            }
            else
            {
                child.color = Color.clear;
            }
        }
    }

    public GameObject GetLastFreeItem(Transform skill, int skillid)
    {
        var skills = Soccer.SkillsManager.Instance.GetAllSkills();
        Transform transform = skill.Find("stat_tick_active");

        // Returns the tick at Level - 1, the last yellow tick that UpdateSkillValueInternal draws
        // for that skill.
        GameObject go = transform.GetChild(skills[skillid].Level - 1).gameObject;
        return go;
    }
}
