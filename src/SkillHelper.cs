using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;

public static class SkillHelper
{
  /// <summary>
  /// Returns elapsed and total cast time; num2 and num3 simplify to total = CastTime, e.g. CastTime
  /// 2, until 10, now 9.5 gives 1.5 of 2.
  /// </summary>
  public static CappedValueDouble CalculateCastTime(SkillDefinition skillDef, double castUntilTime, double gameTime, int skillPoints)
  {
    float num1 = skillDef.CastTime != null ? skillDef.CastTime.Get(skillPoints) : 0.0f;
    double num2 = castUntilTime - (double) num1;
    double num3 = castUntilTime - num2;
    return new CappedValueDouble(num3 - (castUntilTime - gameTime), num3);
  }

  /// <summary>
  /// Reports the first skill still casting at gameTime; with none, both parts of the result are
  /// null.
  /// </summary>
  public static UKTuple<int?, CappedValueDouble?> CalculateCastTime(List<SkillCastStatus> skills, double gameTime)
  {
    foreach (SkillCastStatus current in skills)
    {
      if (current.CastUntilGameTime >= gameTime)
      {
        // E.g. start 4, until 6, now 5 gives 1 of 2 seconds done.
        double num1 = (double) current.CastUntilGameTime - (double) current.CastStartGameTime;
        double num2 = num1 - (current.CastUntilGameTime - gameTime);
        return new UKTuple<int?, CappedValueDouble?>(new int?(current.Id), new CappedValueDouble?(new CappedValueDouble(num2, num1)));
      }
    }
    return new UKTuple<int?, CappedValueDouble?>((int?) null, new CappedValueDouble?());
  }
}
