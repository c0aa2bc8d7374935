/*
 * Runs the timed speed changes of a time-limit stage. initTimeMission turns the level's option
 * list into a list of stages, each with a length in ticks and a faster or slower direction;
 * without such a list the mission stays inactive. The caller then ticks checkNextPeriod, which
 * ends a stage when its ticks run out, shortens or lengthens the falling time by 0.07 and moves
 * on. It also ticks checkNextSupply, which reports a supply chance every third tick. After the
 * last stage the list is dropped, so both checks return false from then on.
 */
using UnityEngine;

public class TimeMission
{
    private enum IntervalType
    {
        Fast5,      // 5秒ごとにやや高速
        Fast7,      // 7秒ごとにやや高速
        Fast10,     // 10秒ごとにやや高速
        Fast15,     // 15秒ごとにやや高速
        Fast20,     // 20秒ごとにやや高速
        Fast30,     // 30秒ごとにやや高速
        Fast45,     // 45秒ごとにやや高速
        Fast60,     // 60秒ごとにやや高速
        Fast80,     // 80秒ごとにやや高速
        Slow5,      // 5秒ごとにやや低速
        Slow7,      // 7秒ごとにやや低速
        Slow10,     // 10秒ごとにやや低速
        Slow15,     // 15秒ごとにやや低速
        Slow20,     // 20秒ごとにやや低速
        Slow30,     // 30秒ごとにやや低速
        Slow45,     // 45秒ごとにやや低速
        Slow60,     // 60秒ごとにやや低速
        Slow80,     // 80秒ごとにやや低速
        IntervalTypeMax,
    }

    /// <summary>
    /// Null means inactive; isActive and both checks depend on it.
    /// </summary>
    private IntervalType[] scenario;        // 全行程
    private int scenarioIdx;           // 現在行程番号
    private int scenarioTick;          // 現在行程時間
    /// <summary>
    /// The value -1 marks that the first stage's length has not been read yet.
    /// </summary>
    private int scenarioInterval = -1; // 現在行程移行までのティック数
    private int supplyTick;            // 補充機会ティック
    private int supplyInterval = 3;    // 補充機会時間
    /// <summary>
    /// Starts at 0.8, moves in steps of 0.07 and is never set below 0.25.
    /// </summary>
    private float fallingTime = 0.8f;
    /// <summary>
    /// No method here changes this value.
    /// </summary>
    private float flushTime = 4f;

    /// <summary>
    /// タイムミッションのアクティブ状態を返す
    /// </summary>
    /// <returns>有効true、無効false</returns>
    public bool isActive()
    {
        return this.scenario != null;
    }

    /// <summary>
    /// 毎秒ごとのミッション初期化処理
    /// </summary>
    /// <param name="leveldata"></param>
    public void initTimeMission( Level leveldata )
    {
        // 通常モードの場合は、タイムミッションを初期化しない
        if ( leveldata.optionset == null || leveldata.optionset.Length == 0 || Singleton<UIManager>.instance.stageType != "TIMELIMIT" ){
            // Outside time-limit stages, or with no options, scenario is left as it was, which is
            // null on a fresh object.
            return;
        }

        // シナリオ設定
        scenario = new IntervalType[ leveldata.optionset.Length ];
        for( int i = 0; i < scenario.Length; i++ ){
            // Each option value is cast to OptionType. An unknown value maps to IntervalTypeMax,
            // whose length is 0, so that stage ends on the next tick.
            scenario[ i ] = optToIntervalType( (OptionType)leveldata.optionset[ i ] );
        }
    }	// initTimeMission

    /// <summary>
    /// ひとティック分の加算と、条件確認
    /// </summary>
    /// <returns>ゲームオーバー判定が必要な場合true、ない場合false</returns>
    public bool checkNextPeriod()
    {
        // 無効状態では判定不要
        if ( !this.isActive() ){
            return false;
        }

        // 初期化されていない場合は初期化する
        if ( scenarioInterval == -1 ){
            // The first call only reads the first stage's length and counts no tick.
            scenarioInterval = getIntervalTime( scenario[ scenarioIdx ] );
            return false;
        }

        // ティック数が規定に達したら、シナリオ進行する
        if ( ++scenarioTick >= scenarioInterval){
            // パラメータ変更
            this.UpdateScenario( scenario[ scenarioIdx ] );

            // The stage just finished has now taken effect. Example with stages F5 then S10: call
            // 1 sets the length to 5, and calls 2 to 6 count ticks 1 to 5. Call 6 then lowers the
            // falling time from 0.8 to 0.73, moves to S10 with length 10 and returns true.
            ++scenarioIdx;
            if ( scenarioIdx < scenario.Length ){
                scenarioInterval = getIntervalTime( scenario[ scenarioIdx ] );
            }else{
                // After the last stage the mission turns inactive, and later checks report
                // nothing.
                scenario = null;	// 強制無効
            }

            scenarioTick = 0;
            // True tells the caller that a stage changed and a game-over check is needed.
            return true;
        }

        // ここまで来たら判定不要
        return false;
    }

    /// <summary>
    /// アイテムボーナス付与確認
    /// </summary>
    /// <returns></returns>
    public bool checkNextSupply()
    {
        // 無効状態では判定不要
        if ( !this.isActive() ){
            return false;
        }

        // アイテム補充判定
        if ( ++supplyTick < supplyInterval){
            return false;
        }
        // With supplyInterval 3, ticks 1 and 2 return false, and tick 3 resets the count and
        // returns true.
        supplyTick = 0;
        return true;
    }

    /// <summary>
    /// 現在の落下所要時間の取得
    /// </summary>
    /// <returns></returns>
    public float getFallingTime()
    {
        return fallingTime;
    }

    public float getFlushTime()
    {
        return this.flushTime;
    }

    private void setFallingTime( float tm )
    {
        // A value below 0.25 is ignored and the old time kept. From 0.8, seven speed-ups reach
        // about 0.31, and an eighth, about 0.24, is refused. Slowing down has no upper limit.
        fallingTime = (tm < 0.25f) ? fallingTime : tm;
    }

    private void incFallingTime()
    {
        setFallingTime( fallingTime + 0.07f );
    }

    private void decFallingTime()
    {
        setFallingTime( fallingTime - 0.07f );
    }

    /// <summary>
    /// タイムミッションの設定値更新
    /// </summary>
    /// <param name="interval"></param>
    private void UpdateScenario( IntervalType interval )
    {
        // Only the direction matters here; getIntervalTime supplies the stage length, and
        // IntervalTypeMax changes nothing.
        switch( interval ){
        case IntervalType.Fast5:
        case IntervalType.Fast7:
        case IntervalType.Fast10:
        case IntervalType.Fast15:
        case IntervalType.Fast20:
        case IntervalType.Fast30:
        case IntervalType.Fast45:
        case IntervalType.Fast60:
        case IntervalType.Fast80:
            decFallingTime();
            break;

        case IntervalType.Slow5:
        case IntervalType.Slow7:
        case IntervalType.Slow10:
        case IntervalType.Slow15:
        case IntervalType.Slow20:
        case IntervalType.Slow30:
        case IntervalType.Slow45:
        case IntervalType.Slow60:
        case IntervalType.Slow80:
            incFallingTime();
            break;
        }
    }

    /// <summary>
    /// 次シナリオまでの時間を返す
    /// </summary>
    /// <param name="interval">シナリオ定義</param>
    /// <returns>インターバル時間（単位：秒）</returns>
    private int getIntervalTime( IntervalType interval )
    {
        // Fast and Slow stages with the same number share a length; for example, both F10 and S10
        // last 10 ticks.
        switch( interval ){
        case IntervalType.Fast5:    return 5;
        case IntervalType.Fast7:    return 7;
        case IntervalType.Fast10:   return 10;
        case IntervalType.Fast15:   return 15;
        case IntervalType.Fast20:   return 20;
        case IntervalType.Fast30:   return 30;
        case IntervalType.Fast45:   return 45;
        case IntervalType.Fast60:   return 60;
        case IntervalType.Fast80:   return 80;
        case IntervalType.Slow5:    return 5;
        case IntervalType.Slow7:    return 7;
        case IntervalType.Slow10:   return 10;
        case IntervalType.Slow15:   return 15;
        case IntervalType.Slow20:   return 20;
        case IntervalType.Slow30:   return 30;
        case IntervalType.Slow45:   return 45;
        case IntervalType.Slow60:   return 60;
        case IntervalType.Slow80:   return 80;
        default:                    return 0;
        }
    }

    /// <summary>
    /// シナリオ型をインターバル型に変換して返す
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    private IntervalType optToIntervalType( OptionType type )
    {
        switch( type ){
        case OptionType.F5:     return IntervalType.Fast5;
        case OptionType.F7:     return IntervalType.Fast7;
        case OptionType.F10:    return IntervalType.Fast10;
        case OptionType.F15:    return IntervalType.Fast15;
        case OptionType.F20:    return IntervalType.Fast20;
        case OptionType.F30:    return IntervalType.Fast30;
        case OptionType.F45:    return IntervalType.Fast45;
        case OptionType.F60:    return IntervalType.Fast60;
        case OptionType.F80:    return IntervalType.Fast80;
        case OptionType.S5:     return IntervalType.Slow5;
        case OptionType.S7:     return IntervalType.Slow7;
        case OptionType.S10:    return IntervalType.Slow10;
        case OptionType.S15:    return IntervalType.Slow15;
        case OptionType.S20:    return IntervalType.Slow20;
        case OptionType.S30:    return IntervalType.Slow30;
        case OptionType.S45:    return IntervalType.Slow45;
        case OptionType.S60:    return IntervalType.Slow60;
        case OptionType.S80:    return IntervalType.Slow80;
        default:                return IntervalType.IntervalTypeMax;
        }
    }
}
