MODULE JobsDemo
  CONST robtarget p10 := [[500,0,500],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
  PERS robtarget p20 := [[600,100,500],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
  PERS wobjdata wobj1 := [FALSE,TRUE,"",[[0,0,0],[1,0,0,0]],[[0,0,0],[1,0,0,0]]];
  VAR jointtarget jt1;
  VAR pos pp;
  VAR num cnt := 0;
  VAR num regArr{3} := [1,2,3];
  VAR num mat{2,2} := [[1,2],[3,4]];
  VAR dnum big := 5000000000;
  VAR bool flag := FALSE;
  VAR string msg := "hello";
  VAR dionum dval := 0;
  VAR intnum intno1;
  VAR intnum intno2;
  VAR errnum ERR_MYERR := -1;

  PROC main()
    MoveL p10, v1000, z50, tool0;
    MoveL p20, v500, fine, tool0 \WObj:=wobj1;
    MoveJ Offs(p10,0,0,100), v1000 \T:=2, z10, tool0;
    TPWrite msg \Num:=reg1;
    WaitTime 0.5;
    Incr cnt;
    SetDataVal "reg1", reg2;
    myProc reg1, cnt \sw;
    reg1 := reg2 + regArr{2} * mat{1,2};
    p20.trans.x := p10.trans.x + 10;
    pp := p10.trans;
    flag := NOT flag AND reg1 > 5;
    msg := NumToStr(reg1, 2 \Exp);
    cnt := addUp(reg1 \b:=reg2);
    big := big + 1;
    dval := 1;
    jt1 := CJointT();
    IF reg1 > 5 THEN
      reg2 := 1;
    ELSEIF reg1 > 2 THEN
      reg2 := 2;
    ELSE
      reg2 := 3;
    ENDIF
    FOR i FROM 1 TO 3 DO
      regArr{i} := i;
    ENDFOR
    FOR j FROM 10 TO 0 STEP -2 DO
      WaitTime 0.1;
    ENDFOR
    TEST reg1
    CASE 1:
      reg2 := 10;
    CASE 2, 3:
      reg2 := 20;
    DEFAULT:
      reg2 := 0;
    ENDTEST
    WHILE cnt < 3 DO
      Incr cnt;
    ENDWHILE
    CONNECT intno1 WITH myTrap;
    ITimer 1, intno1;
    GOTO lbl1;
  lbl1:
    ! comment line
    GOTO lbl2;
  lbl2:
    check reg1;
  ENDPROC

  PROC myProc(num n, INOUT num c \switch sw)
    c := c + n;
  ENDPROC

  PROC otherProc()
    TPWrite "other";
  ENDPROC

  PROC check(num v)
    IF v < 0 THEN
      RAISE ERR_MYERR;
    ENDIF
  ERROR
    RAISE;
  ENDPROC

  FUNC num addUp(num a \num b)
    IF Present(b) THEN
      RETURN a + b;
    ENDIF
    RETURN a;
  ENDFUNC

  TRAP myTrap
    TPWrite "trap";
  ENDTRAP

  TRAP otherTrap
    TPWrite "other trap";
  ENDTRAP
ENDMODULE
