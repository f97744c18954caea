/*
 * Computes cast progress as a CappedValueDouble of elapsed time against total cast time.
 */
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;

public static class SkillHelper
{
  public static CappedValueDouble CalculateCastTime(SkillDefinition skillDef, double castUntilTime, double gameTime, int skillPoints)
  {
    // A skill without a CastTime counts as a zero-length cast. With CastTime 2, castUntilTime 10
    // and gameTime 9, duration is 2 and elapsed is 1.
    float castTime = skillDef.CastTime != null ? skillDef.CastTime.Get(skillPoints) : 0.0f;
    double castStart = castUntilTime - castTime;
    double duration = castUntilTime - castStart;
    return new CappedValueDouble(duration - (castUntilTime - gameTime), duration);
  }

  public static UKTuple<int?, CappedValueDouble?> CalculateCastTime(List<SkillCastStatus> skills, double gameTime)
  {
    // Returns the first skill still casting at gameTime, e.g. start 5, until 8, now 6 gives 1 of
    // 3. With no such skill both parts are null, and skills must not be null.
    foreach (SkillCastStatus current in skills)
    {
      if (current.CastUntilGameTime >= gameTime)
      {
        double duration = current.CastUntilGameTime - current.CastStartGameTime;
        double done = duration - (current.CastUntilGameTime - gameTime);
        return new UKTuple<int?, CappedValueDouble?>(new int?(current.Id), new CappedValueDouble?(new CappedValueDouble(done, duration)));
      }
    }
    return new UKTuple<int?, CappedValueDouble?>(null, new CappedValueDouble?());
  }
}
