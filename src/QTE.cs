/*
 * Runs quick-time minigames for summon types through a static registry and one shared controller.
 * Each minigame registers itself by type in Awake; QGo activates the controller, plays its opening
 * tween, and starts either the tutorial or the normal minigame, depending on SaveCount versus
 * TutorialCount. The controller's Update calls one of three per-frame delegates chosen by uid:
 * idle, the slot a running minigame fills through StUpr or DeySt, or the open/close tween. End
 * hands the score to the QGo callback and then starts the closing tween. Ctl.Start must have run
 * before QGo, because it sets ctl and both event delegates.
 */
using UnityEngine;
using System;
using MEC;

public sealed class QMr
{
  public delegate void Sco( int _rnk );
  public delegate void Upr();

  /// <summary>
  /// Callback from the latest QGo call; End passes it the minigame's score.
  /// </summary>
  private static QMr.Sco    CoBak;
  /// <summary>
  /// Set by Ctl.Start to GtSco, which clears the minigame slot and plays the tween in reverse.
  /// </summary>
  private static QMr.Upr    EndEv;
  private static QMr.Ctl         ctl;
  private static QMr.Upr opnCtlEv;

  /// <summary>
  /// Per type, how many tutorial runs are played before QGo switches to the normal minigame. With
  /// every entry at 1, each type shows its tutorial once.
  /// </summary>
  public static int[] TutorialCount = { 1, 1, 1, 1, 1, 1, 1, 1 };
  /// <summary>
  /// Tutorial runs completed per type, indexed like TutorialCount. The tutorial minigame increments
  /// it and persists it through QTE.SaveCount.
  /// </summary>
  public static int[] SaveCount = new int[ 8 ];

  public static void QGo( E_SummonType _q , QMr.Sco _cb )
  {
    // The opening tween starts first; the minigame's per-frame slot runs only after InAni sees the
    // tween finish and sets uid to 1.
    ctl.gameObject.SetActive( true );
    QMr.opnCtlEv();
    
    QMr.CoBak = _cb;

    // Enum values 1..8 map to slots 0..7, and any other value throws IndexOutOfRangeException.
    // Example: SaveCount 0 < TutorialCount 1 picks the tutorial entry.
    int _id = ( int )_q -1;
    if( SaveCount[_id] < TutorialCount[_id] )
    {
      QMr.QteT[_id].gameObject.SetActive( true );
      QMr.QteT[_id].Go();
    }
    else
    {
      QMr.Qte[_id].gameObject.SetActive( true );
      QMr.Qte[_id].Go();
    }
  }

  /// <summary>
  /// True when a non-tutorial minigame has registered for the type; tutorial entries are not
  /// checked.
  /// </summary>
  public static bool QCnTy( E_SummonType _q ) { return QMr.Qte[ ( int )_q -1 ] != null; }

  /// <summary>
  /// No-op delegate that leaves a per-frame slot idle.
  /// </summary>
  private static void Emp() {}
  
  /// <summary>
  /// Registered minigames per type, filled by QTE.Awake; QteT holds the tutorial variants.
  /// </summary>
  private static Ctl.QTE[] Qte  = new Ctl.QTE[ 8 ];
  private static Ctl.QTE[] QteT = new Ctl.QTE[ 8 ];

  public abstract class Ctl : MonoBehaviour
  {
    [SerializeField]
    private GameObject BG;
    public static Vector3 Sc = new Vector3( 1.0f , 1.0f , 1.0f );
    
    private GameObject[]  BGForEffects;
    
		private TweenPosition _bgTween;
		private TweenAlpha _blackTween;
    
    /// <summary>
    /// Index into mur: 0 idle, 1 minigame slot, 2 open/close tween.
    /// </summary>
    public  int uid;
    
    /// <summary>
    /// Direction InAni plays the tween in: true opens, false closes.
    /// </summary>
    private bool     IsOn;
    /// <summary>
    /// Lets InAni start the tween only once per Opn or GtSco.
    /// </summary>
    private bool readyToTween;
    private int     AID;
    private float     tmr;
    private QMr.Upr[] mur;
    
    private void Start()
    {
      _bgTween = BG.GetComponent< TweenPosition >();
      _blackTween = transform.Find("Black").GetComponent< TweenAlpha >();
      
      QMr.ctl = this;
      QMr.EndEv  = new QMr.Upr( GtSco );
      QMr.opnCtlEv = new QMr.Upr( Opn  );
      
      mur =
      new QMr.Upr[]
      {
        new QMr.Upr( InChkZ ),
        new QMr.Upr( Emp ),
        new QMr.Upr( InAni )
      };

      // Builds five light strips: child 0 of BG plus four clones at these Y offsets. Index 0's Y
      // is never applied, because the original keeps its own position. The clones start hidden and
      // transparent.
      float[] _posY = { -138.92f, 71.61f, 143.7f, 214.72f, 286.62f };
      Vector3 _pos = new Vector3( -0.7f , 0.0f , 0.0f );
      BGForEffects = new GameObject[ 5 ];
      BGForEffects[0] = BG.transform.GetChild(0).gameObject;
      for (int i=1 ; i < BGForEffects.Length ; i++)
      {
        BGForEffects[i] = NGUITools.AddChild( BGForEffects[ 0 ] , BGForEffects[ 0 ] );
        _pos.y = _posY[i];
        BGForEffects[i].transform.localPosition = _pos;
        BGForEffects[i].SetActive(false);
        BGForEffects[i].GetComponent<UISprite>().color = Color.clear;
      }

      AID = 0;
      
      // Stays hidden until QGo activates it; by then this Start has already registered the
      // controller.
      this.gameObject.SetActive( false );
    }
    
    private void Update()
    {
      // Slot 1 may hold a multicast chain installed by StUpr.
      mur[ this.uid ]();
    }
    
    private void InChkZ()
    {
    }
    
    /// <summary>
    /// Starts the tween once, then returns each frame while the NGUI position tween is still
    /// enabled, that is, while it plays. Opening ends by switching to slot 1 so the minigame runs;
    /// closing hides BG and goes idle.
    /// </summary>
    private void InAni()
    {
      if (IsOn)
      {
	      if( readyToTween && !_bgTween.enabled )
	      {
		      _bgTween.PlayForward();
		      _blackTween.PlayForward();
		      readyToTween = false;
	      }
        
	      if( _bgTween.enabled ) return;
        
	      uid = 1;
      }
      else
      {
	      if( readyToTween && !_bgTween.enabled )
	      {
		      _bgTween.PlayReverse();
		      _blackTween.PlayReverse();
		      readyToTween = false;
	      }
        
	      if( _bgTween.enabled ) return;

	      BG.SetActive( false );
	      uid = 0;
      }
    }
    
    /// <summary>
    /// Advances one step every 0.5 s. Steps 0–4 reveal strips 0–4 at brightness 1.0, 0.8, 0.6, 0.4
    /// and 0.2 (Color multiplication scales alpha too), and step 5 hides them all and restarts, so
    /// one cycle lasts 3 s. tmr starts at 0, so the first call fires at once.
    /// </summary>
    private void LightUp()
    {
      if( tmr < Time.timeSinceLevelLoad )
      {
        tmr = Time.timeSinceLevelLoad + 0.5f;
        switch( AID )
        {
          case 0:
            BGForEffects[AID].SetActive(true);
            BGForEffects[AID].GetComponent<UISprite>().color = Color.white;
            AID++;
            break;
          
          case 1:
            BGForEffects[AID].SetActive(true);
            BGForEffects[AID].GetComponent<UISprite>().color = Color.white*0.8f;
            AID++;
            break;
          
          case 2:
            BGForEffects[AID].SetActive(true);
            BGForEffects[AID].GetComponent<UISprite>().color = Color.white*0.6f;
            AID++;
            break;
          
          case 3:
            BGForEffects[AID].SetActive(true);
            BGForEffects[AID].GetComponent<UISprite>().color = Color.white*0.4f;
            AID++;
            break;
          
          case 4:
            BGForEffects[AID].SetActive(true);
            BGForEffects[AID].GetComponent<UISprite>().color = Color.white*0.2f;
            AID++;
            break;
          
          case 5:
            for (int i=0; i<BGForEffects.Length ; i++)
            {
              BGForEffects[i].SetActive( false );
              BGForEffects[i].GetComponent<UISprite>().color = Color.clear;
            }
            AID = 0;
            break;
        }
      }
    }
    
    private void GtSco()
    {
      this.mur[1] = new QMr.Upr( Emp );
      readyToTween = true;
      this.IsOn = false;
      this.uid = 2;
    }
    
    /// <summary>
    /// Reached through opnCtlEv from QGo: shows BG and arms the opening tween.
    /// </summary>
    private void Opn()
    {
      BG.SetActive( true );
      readyToTween = true;
      this.IsOn = true;
      this.uid = 2;
    }

    public abstract class QTE : MonoBehaviour
    {
      [SerializeField] private bool isTutorial = false;
      protected E_SummonType ID;

      private bool isAwake;
      
      protected int        sco;
      protected Vector2[]  UIPos;
      protected QMr.Upr    upr;
      protected QMr.Upr     en;
      protected QMr.Upr    waE;
      protected QMr.Ctl.QTE.Tmr tm;
      
      protected abstract void Awk();
      protected abstract void St();
      
      private void Awake()
      {
        Awk();

        // Registers by type and by the isTutorial flag. Once both variants of a type are
        // registered, the one whose Awake runs second deactivates itself.
        if(!this.isTutorial) QMr.Qte[ ( int )ID -1 ] = this;
        else QMr.QteT[ ( int )ID -1 ] = this;

	      if( QMr.Qte[ ( int )ID -1 ] != null && QMr.QteT[ ( int )ID -1 ] != null )
		      this.gameObject.SetActive( false );

      }

      public void Go()
      {
        BattleManager.IsPauseSummon = true; // 소환볼 잠시 정지
        
        // The score is reset before St, so End reports only this run.
        this.sco  = 0;
        
        St();
      }

      protected virtual void End()
      {
        // The QGo callback receives the score before the controller closes and summoning resumes.
        QMr.CoBak( this.sco );
        QMr.EndEv();
        this.gameObject.SetActive( false );
        BattleManager.IsPauseSummon = false;
      }
      
      protected void SaveCount( int _index )
      {
        // Persists the run count of the given slot under the key STutorialCount_{index}.
        MainManager.Instance.MainCacheData.SetInt( String.Format( "STutorialCount_{0}", _index ), QMr.SaveCount[ _index ] );
      }
      
      protected void StUpr( QMr.Upr _upr )
      {
        // Installs the minigame's per-frame delegate and chains LightUp after it, so the strips
        // cycle while the minigame runs. The delegate value is copied, so later changes to the
        // caller's variable need another StUpr call.
        QMr.ctl.mur[ 1 ]  = _upr;
        QMr.ctl.mur[ 1 ] += new QMr.Upr( QMr.ctl.LightUp );
      }
      
      protected void DeySt( float _t , QMr.Upr _evt )
      {
        // Waits _t seconds, then WatSt calls _evt once.
        this.tm =  new QTE.Tmr( _t );
        this.waE = _evt;
        QMr.ctl.mur[ 1 ] = WatSt;
      }
      
      private void WatSt()
      {
        if( this.tm.Rch )
        {
           // The slot is cleared before the event runs, so an event that installs its own slot
           // with StUpr is not overwritten.
           QMr.ctl.mur[ 1 ] = QMr.Emp;
           this.waE();
           this.waE = null;
        }
      }
      
      /// <summary>
      /// Deadline timer read against Time.timeSinceLevelLoad. tm holds the reciprocal of the
      /// duration, so progress is remaining time multiplied by tm.
      /// </summary>
      protected struct Tmr
      {
        public Tmr( float _tm )
        {
          this.isPause = false;
          this.record  = 0.0f;
          this.tm  = 1.0f / _tm;
          this.tmr = Time.timeSinceLevelLoad + _tm;
        }
        
        public bool isPause;
        private float record;
        
        private float  tmr;
        private float  tm;
        
        public bool InT{ get{ return Time.timeSinceLevelLoad < this.tmr; } }
        /// <summary>
        /// Rch requires being strictly past the deadline; at exactly the deadline, InT and Rch are
        /// both false.
        /// </summary>
        public bool Rch{ get{ return this.tmr < Time.timeSinceLevelLoad; } }

        /// <summary>
        /// Progress from 0 up to 1. With isPause it pushes the deadline forward by the last
        /// recorded remainder and returns the progress held at that remainder.
        /// </summary>
        public float O2l
        {
          get
          {
            if( isPause )
            {
              this.tmr = Time.timeSinceLevelLoad + record;
              return 1.0f - record * this.tm;
            }

            // Example: a duration of 0.5 s gives tm 2; with 0.2 s left this returns 1 − 0.2×2 =
            // 0.6 and records 0.2 for the pause branch.
            if( Time.timeSinceLevelLoad < this.tmr )
            {
              record = this.tmr - Time.timeSinceLevelLoad;
              return 1.0f - ( this.tmr - Time.timeSinceLevelLoad ) * this.tm;
            }
            return 1.0f;
          }
        }
        
        public float l2O
        {
          get
          {
            // Remaining fraction, falling from 1 to 0; with 0.2 s of 0.5 s left it returns 0.4.
            if( Time.timeSinceLevelLoad < this.tmr ) return ( this.tmr - Time.timeSinceLevelLoad ) * this.tm;
            return 0.0f;
          }
        }
      }
      
      /// <summary>
      /// Floating judgement sprite for one button: it shows a GREAT, GOOD or MISS frame pair,
      /// blinks between the two frames and drifts upward for 0.5 s.
      /// </summary>
      protected sealed class FeBak
      {
        private QTE mn;

        private UISprite Sp;
        private Transform trn;
        private ParticleSystem ptc;
        private Vector3 pos;

        private bool Ac;

        private int sid;
        private int ssd;
        private int  sc;
        private int FID;

        private  float tm;
        private float tmr;
        private static string[][] StrSp;
        
        public FeBak( Transform _trn , QTE _mn , int _id )
        {
          mn = _mn;
          trn = _trn;
          FID = _id;
          trn.localPosition = pos = mn.UIPos[ FID ];
          
          Transform _trH = _trn.GetChild(0);
          ptc = _trH.GetComponent< ParticleSystem >();

          Sp = trn.GetComponent< UISprite >();

          // Hooks into the owner's upr and en chains, so the owner must call upr every frame for
          // this sprite to animate.
          mn.upr += new QMr.Upr( Upr );
          mn.en  += new QMr.Upr( End );

          Sp.alpha =        0.0f;
          ptc.gameObject.SetActive( true );
          trn.gameObject.SetActive( true );

          Ac = false;
          
          // Sprite names shared by all instances; the row is the judgement passed to Run, the
          // column the blink frame.
          if( StrSp == null )
          {
            StrSp = new string[][]
            {
              new string[] { "GREAT1" , "GREAT2" },
              new string[] { "GOOD1" ,  "GOOD2"  },
              new string[] { "MISS1" ,  "MISS2"  }
            };
          }
        }

        public void rAc()
        {
          Sp.alpha = 0.0f;
          trn.localPosition = pos = mn.UIPos[ FID ];
          ptc.gameObject.SetActive( true ); trn.gameObject.SetActive( true );
          Ac = false;
        }
        
        private void End()
        {
          ptc.gameObject.SetActive( false ); trn.gameObject.SetActive( false );
        }
        
        private void Upr()
        {
          if( Ac )
          {
            tmr = tm - Time.timeSinceLevelLoad;
            if( 0.0f < tmr )
            {
              // The frame flips every 0.2 s: 0.45 s left gives floor(2.25)%2 = 0, and 0.35 s gives
              // 1. The sprite name changes only on a flip.
              sc  = Mathf.FloorToInt( tmr * 5.0f ) % 2;
              if( !ssd.Equals( sc ) ) Sp.spriteName = StrSp[ sid ][ ssd = sc ];
              
              // Rises by 1 − remaining each frame, so the drift speeds up from 0.5 to nearly 1
              // unit per frame as time runs out.
              pos.y += 1.0f - tmr;
              trn.localPosition = pos;
            }
            else { Sp.alpha = 0.0f; Ac = false; }
          }
        }
        
        /// <summary>
        /// _id selects the StrSp row (0..2), and only 0 plays the particles. Calling again while
        /// active restarts the 0.5 s timer without moving the sprite back.
        /// </summary>
        public void Run( int _id )
        {
          if( !Ac )
          {
            trn.localPosition = pos = mn.UIPos[ FID ];
            Sp.alpha = 1.0f;
            Ac = true;
          }
          if( _id.Equals( 0 ) ) 
            ptc.Play();
          
          tm = Time.timeSinceLevelLoad + 0.5f;
          Sp.spriteName = StrSp[ sid = _id ][ ssd = 0 ];
        }
      }
    }
  }
}
