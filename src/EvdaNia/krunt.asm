*--------------------------------------------------------------
* krunt.asm  K runtime library (6809)
*
* Appended by the K compiler to every compiled program.
* Binary routines: a = left operand on the U stack (popped),
* b = right operand in D.  Values return in D with Z set
* exactly when D = 0.  Y, DP and S are kept.
*
* Machine-dependent part (FM-7 BIOS): _out1c and @getc only.
*--------------------------------------------------------------
	proc
*------------------------------ FM-7 BIOS ---------------------
* _out1c: print the character in B (OUTPUT request $14)
_out1c	pshs d,x,y,u
	leax @rcb,pcr
	stb 8,x
	lda #$14
	sta ,x
	leay 8,x
	sty 2,x
	ldd #1
	std 4,x
	jsr [$fbfa]
	puls d,x,y,u,pc
* @getc: wait for a key, its code in B (KEYIN request $15)
@getc	pshs a,x,y,u
	leax @rcb,pcr
	lda #$15
	sta ,x
	jsr [$fbfa]
	leax @rcb,pcr
	ldb 2,x
	puls a,x,y,u,pc
@rcb	rmb 9
*------------------------------ comparisons -------------------
_beq	cmpd ,u++
	beq @true
@false	clra
	clrb
	rts
@true	ldd #1
	rts
_bne	cmpd ,u++
	bne @true
	bra @false
_blt	cmpd ,u++
	blt @true
	bra @false
_bgt	cmpd ,u++
	bgt @true
	bra @false
_ble	cmpd ,u++
	ble @true
	bra @false
_bge	cmpd ,u++
	bge @true
	bra @false
*------------------------------ arithmetic --------------------
* _muls: D = a * b (low 16 bits), X kept
_muls	pshs d
	lda 1,u
	ldb ,s
	mul
	pshs b
	lda ,u
	ldb 2,s
	mul
	addb ,s+
	stb ,s
	lda 1,u
	ldb 1,s
	mul
	adda ,s
	leas 2,s
	leau 2,u
	cmpd #0
	rts
* _divs: D = a / b (toward zero), X = remainder (sign of a)
_divs	pshs y
	leas -6,s
	clr ,s
	clr 1,s
	tsta
	bpl @dv1
	com ,s
	bsr @neg
@dv1	std 2,s
	ldd ,u++
	bpl @dv2
	com ,s
	com 1,s
	bsr @neg
@dv2	std 4,s
	clra
	clrb
	ldy #16
@dv3	lsl 5,s
	rol 4,s
	rolb
	rola
	subd 2,s
	bcc @dv4
	addd 2,s
	bra @dv5
@dv4	inc 5,s
@dv5	leay -1,y
	bne @dv3
	tst 1,s
	beq @dv6
	bsr @neg
@dv6	tfr d,x
	ldd 4,s
	tst ,s
	beq @dv7
	bsr @neg
@dv7	leas 6,s
	puls y
	cmpd #0
	rts
@neg	coma
	comb
	addd #1
	rts
* _rnd: D = n in, D = 0 .. n-1 out (xorshift 7,9,8)
_rnd	pshs d
	ldd @seed,pcr
	bne @rn1
	incb
@rn1	pshs d
	ldx #7
@rn2	lslb
	rola
	leax -1,x
	bne @rn2
	eora ,s
	eorb 1,s
	std ,s
	lsra
	eora 1,s
	sta 1,s
	eora ,s
	sta ,s
	ldd ,s++
	std @seed,pcr
	anda #$7f
	pshu d
	puls d
	lbsr _divs
	tfr x,d
	cmpd #0
	rts
@seed	rmb 2
*------------------------------ input -------------------------
* _input: read a line into the buffer at X, D = its value
_input	pshs x,y
	tfr x,y
@in1	lbsr @getc
	cmpb #13
	beq @in2
	lbsr _out1c
	stb ,y+
	bra @in1
@in2	clr ,y
	bsr _outcrlf
	leas -3,s
	clr ,s
	clr 1,s
	clr 2,s
@in3	ldb ,x+
	cmpb #$20
	beq @in3
	cmpb #$2d
	bne @in4
	com ,s
	ldb ,x+
	bra @in5
@in4	cmpb #$2b
	bne @in5
	ldb ,x+
@in5	subb #$30
	cmpb #9
	bhi @in6
	pshs b
	ldd 2,s
	lslb
	rola
	pshs d
	lslb
	rola
	lslb
	rola
	addd ,s++
	addb ,s+
	adca #0
	std 1,s
	ldb ,x+
	bra @in5
@in6	ldd 1,s
	tst ,s
	beq @in7
	lbsr @neg
@in7	leas 3,s
	puls x,y
	cmpd #0
	rts
* _get: wait for a key, D = its code
_get	lbsr @getc
	clra
	tstb
	rts
*------------------------------ output ------------------------
_outcrlf	pshs b
	ldb #13
	lbsr _out1c
	ldb #10
	lbsr _out1c
	puls b,pc
* _outspc: print D spaces
_outspc	pshs d,x
	tfr d,x
@sp1	cmpx #0
	ble @sp2
	ldb #$20
	lbsr _out1c
	leax -1,x
	bra @sp1
@sp2	puls d,x,pc
* _outstr: print the 0-terminated string at X
_outstr	pshs d,x
@st1	ldb ,x+
	beq @st2
	lbsr _out1c
	bra @st1
@st2	puls d,x,pc
* _out1l: print the 0-terminated string that follows the call
_out1l	pshs d,x
	ldx 4,s
@ol1	ldb ,x+
	beq @ol2
	lbsr _out1c
	bra @ol1
@ol2	stx 4,s
	puls d,x,pc
* _outhex: D as 4 hex digits, _outhex2: B as 2
_outhex	pshs d
	tfr a,b
	bsr _outhex2
	puls d
_outhex2	pshs d
	lsrb
	lsrb
	lsrb
	lsrb
	bsr @hx1
	ldb 1,s
	bsr @hx1
	puls d,pc
@hx1	andb #$0f
	addb #$30
	cmpb #$39
	bls @hx2
	addb #7
@hx2	lbra _out1c
* _outdec: D as signed decimal, Y = width (0: none),
*          X = 0 pad with spaces, 1 pad with '0'
_outdec	pshs d,x,y
	leas -1,s
	clr ,s
	tsta
	bpl @od1
	com ,s
	lbsr @neg
@od1	ldy #0
@od2	bsr @dv10
	addb #$30
	pshs b
	leay 1,y
	tfr x,d
	cmpd #0
	bne @od2
	tfr y,d
	leax d,s
	tst ,x
	beq @od3
	addd #1
@od3	pshs d
	ldd 5,x
	subd ,s++
	ble @od5
	tst 4,x
	bne @od4
	lbsr _outspc
	bra @od5
@od4	bsr @sign
@od41	pshs d
	ldb #$30
	lbsr _out1c
	puls d
	subd #1
	bne @od41
@od5	bsr @sign
@od6	puls b
	lbsr _out1c
	leay -1,y
	bne @od6
	leas 1,s
	puls d,x,y,pc
@sign	tst ,x
	beq @sg1
	clr ,x
	pshs b
	ldb #$2d
	lbsr _out1c
	puls b
@sg1	rts
* @dv10: X = D / 10, B = D mod 10 (unsigned)
@dv10	pshs d
	lda #16
	clrb
@dt1	lsl 1,s
	rol ,s
	rolb
	cmpb #10
	blo @dt2
	subb #10
	inc 1,s
@dt2	deca
	bne @dt1
	puls x,pc
	endp
