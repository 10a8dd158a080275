/*
 * Dog-type memory game: buttons light up in a random order, and the player must tap them in that
 * order. Upr dispatches through Evt by EID: 0 shows the sequence, 1 waits for taps, 2 plays the
 * fail animation and 3 the success animation. States 1 to 3 also update the feedback sprites
 * through upr. Three rounds are played; the sequence grows from 3 to 5 to 7 buttons after each
 * success and is reshuffled at the same length after a failure. The score is the number of
 * successful rounds, 0 to 3.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public sealed class StrQt : QMr.Ctl.QTE
{
  private UISprite[] USp;
  private FeBak[]    Fbk;
  private int[]    IDLst;

  private List< int > tmpLt;
    
  private Color[]      Col;
  private bool         fst;
  private QMr.Upr[]    Evt;

  private int nNm;
  private int Num;
  private int Tms;
  private int EID;

  /// <summary>
  /// True while taps are ignored.
  /// </summary>
  private bool WtAnm;
  
  protected override void Awk()
  {
    ID   = E_SummonType.Dog;
    this.fst = true;
  }
  
  protected override void St()
  {
    if( this.fst )
    {
      this.USp    = new UISprite[ 7 ];
      this.Fbk    = new FeBak[ 7 ];
      this.UIPos  = new Vector2[ 7 ];
      this.IDLst  = new int[ USp.Length ];
      this.tmpLt  = new List< int >();

      this.Col    = new Color[]{ Color.black , Color.white , Color.yellow };
      
      Transform _TR = this.transform;
      Vector2  _pos =  new Vector2( 0.0f, 30.0f );
      
      // The feedback template is child 1 of button 0; button 0 uses it directly and the others get
      // a clone.
      GameObject _GO = _TR.GetChild( 0 ).GetChild( 1 ).gameObject;
      
      for( int i = 0 ; i < USp.Length ; i++ )
      {
        Transform _trn = _TR.GetChild( i );

        GameObject _gof = _trn.gameObject;
        _gof.AddComponent< Tp >().Set( i , this );

        USp[ i ] = _trn.GetChild( 0 ).GetComponent< UISprite >();

        // Every feedback sits at the same local offset inside its own button.
        this.UIPos[ i ] =  _pos;
        
        this.Fbk[ i ] =  new FeBak( i==0? _GO.transform : NGUITools.AddChild( _gof , _GO ).transform , this , i );
      }
      
      this.Evt    = new QMr.Upr[]
      {
        new QMr.Upr( Anm     ),
        new QMr.Upr( WtTap   ),
        new QMr.Upr( FailAnm ),
        new QMr.Upr( SucsAnm )
      };
    }
    else for( int i = 0 ; i < 7 ; i++ ) this.Fbk[ i ].rAc();
    
    // 0.6 s pause before the first round.
    DeySt( 0.6f , new QMr.Upr( StaGo ) );
  }
  
  private void StaGo()
  {
    this.Tms   = 0;
    this.Num   = 3;
    RshLt();
    
    this.WtAnm = true;
    StUpr( new QMr.Upr( Upr ) );
  }
  
  private void RshLt()
  {
    // Draws without replacement, so IDLst[0..Num-1] becomes a permutation of buttons 0..Num-1 and
    // tmpLt ends empty.
    for( int i = 0 ; i < this.Num ; i++ )
    {
     this.tmpLt.Add( i );
     this.USp[ i ].color =  this.Col[ 0 ];
    }
    for( int i = 0; i < this.Num ; i++ )
    {
      this.IDLst[i] = this.tmpLt[UnityEngine.Random.Range( 0, this.tmpLt.Count )];
      this.tmpLt.Remove(this.IDLst[i]);
      this.USp[ IDLst[i] ].gameObject.SetActive( true );
    }

    this.tm =  new QMr.Ctl.QTE.Tmr( 0.5f );
    this.nNm = 0;

    this.EID = 0;
  }
  
  private void Anm()
  {
    // Lights the current button from black to white over 0.5 s, then moves on to the next. After
    // the last one, taps are accepted starting from the head of the list.
    this.USp[ this.IDLst[this.nNm] ].color =  Color.Lerp( this.Col[0] , this.Col[1] , this.tm.O2l );
    if( this.tm.Rch )
    {
      this.USp[ this.IDLst[this.nNm] ].color =  this.Col[ 0 ];
      this.nNm++;
      if( this.nNm >= this.Num )
      {
        this.WtAnm =  false;
        this.nNm   =  0;
        this.EID   =  1;
      }
      else
      {
        this.tm =  new QMr.Ctl.QTE.Tmr( 0.5f );
      }
    }
  }
  
  private void WtTap() { this.upr(); }
  
  private void Upr() { this.Evt[ this.EID ](); }
  
  private void Tap( int _id )
  {
    if( !this.WtAnm )
    {
      if( _id.Equals( this.IDLst[ this.nNm ] ) )
      {
        this.USp[ this.IDLst[ this.nNm ] ].color =  this.Col[ 1 ];
        ++this.nNm;
        if( this.nNm >= this.Num )
        {
          // Completing the sequence shows GREAT with particles; every other correct tap shows
          // GOOD.
          this.Fbk[ this.IDLst[ this.nNm -1 ] ].Run( 0 );
          NxtTn( false );
        }
        else
        {
          this.Fbk[ this.IDLst[ this.nNm -1 ] ].Run( 1 );
        }
      }
      else
      { 
        // Wrong tap: the tapped button turns red and the expected one yellow.
        this.USp[ _id ].color = Color.red; USp[ this.IDLst[nNm] ].color = Color.yellow; NxtTn ( true ); 
      }
    }
  }
  
  private void NxtTn( bool _fail )
  {
    // Tms counts rounds played, whether they succeeded or failed.
    ++this.Tms;
    this.WtAnm = true;
    
    if( _fail )
    {
      this.tm =  new QMr.Ctl.QTE.Tmr( 1.0f );
      this.EID = 2;
    }
    else
    {
      this.nNm =  0;
      // From here on, nNm counts success flashes.
      this.tm =  new QMr.Ctl.QTE.Tmr( 0.2f );
      this.EID =  3;
    }
  }
  
  private void FailAnm()
  {
    this.upr();
    
    if( this.tm.Rch )
    {
      // After the 1 s pause, starts a new round of the same length, or ends the game after the
      // third round.
      if( this.Tms < 3 ) RshLt();
      else               EnClr();
    }
  }
  
  private void SucsAnm()
  {
    this.upr();
    
    // fst is reused as the flash phase and left false after the fourth flash, so later success
    // animations start with the brightening half.
    if( this.fst )
    {
      // Fades from yellow to black over 0.2 s; the else branch brightens back.
      for( int i = 0 ; i < this.Num ; i++ ) this.USp[ IDLst[ i ] ].color = Color.Lerp( this.Col[ 0 ] , this.Col[ 2 ] , this.tm.l2O );
      if( this.tm.Rch )
      {
        this.fst =  false;
        this.tm  =  new QMr.Ctl.QTE.Tmr( 0.2f );
      }
    }
    else
    {
      for( int i = 0 ; i < this.Num ; i++ ) this.USp[ IDLst[ i ] ].color = Color.Lerp( this.Col[ 0 ] , this.Col[ 2 ] , this.tm.O2l );
      if( this.tm.Rch )
      {
        if( ++this.nNm >= 4 )
        {
          ++this.sco;
          if( this.Tms < 3 )
          {
            // Rounds 1 and 2 grow Num to 5 and then 7; with three rounds it never exceeds the 7
            // entries of IDLst.
            this.Num += 2;
            this.nNm =  0;
            RshLt();
          }
          else EnClr();
        }
        else
        {
          this.fst =  true;
          this.tm  =  new QMr.Ctl.QTE.Tmr( 0.2f );
        }
      }
    }
  }
  
  private void EnClr()
  {
    for( int i = 0 ; i < USp.Length ; i++ ) USp[ i ].gameObject.SetActive( false );
    // Makes the next St reuse the built buttons and reset the feedbacks with rAc.
    this.fst =  false;
    End();
  }
  
  /// <summary>
  /// Relays NGUI clicks on one button to Tap along with its index.
  /// </summary>
  private sealed class Tp : MonoBehaviour
  {
    private StrQt mr;
    private int TapID;
    
    public void Set( int _id , StrQt _mr )
    {
      TapID = _id;
      mr    = _mr;
    }
    
    private void OnClick()
    {
      mr.Tap( TapID );
    }
  }
}
